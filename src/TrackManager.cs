/*
 * Lays the run out as a chain of Course objects. Each new course starts at the previous one's
 * nextPosition and nextAngle, or at the origin when none is left. Track indices that are a
 * positive multiple of coinRushInterval become coin rushes, and the others map to a course through
 * GetCourseData. Only the newest three courses are kept. randomCourses stores the random draws for
 * the run until ResetRandomCourses clears them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Outrun
{
    /// <summary>
    /// Lays the run as a chain of courses, each one starting where the previous one ends, from grid zero.
    /// </summary>
    public class TrackManager : MonoBehaviour
    {
        public static TrackManager Instance { get; private set; }

        public GameObject GoalPostPrefab;

        private readonly List<Course> courses = new List<Course>();
        private readonly List<int> randomCourses = new List<int>();
        private int nextTrackIndex;
        private int tileSetIndex;

        void Awake()
        {
            // Each Awake overwrites Instance, so the latest one to wake wins.
            Instance = this;
        }

        public void ClearCources()
        {
            while (courses.Count > 0)
            {
                RemoveFirstCourse();
            }
            // Numbering restarts at 0, but the random draws are kept.
            nextTrackIndex = 0;
        }

        public void ResetRandomCourses()
        {
            randomCourses.Clear();
        }

        public void RestoreCourseIndex(int trackIndex)
        {
            nextTrackIndex = trackIndex;
        }

        // Every coinRushInterval-th track is a coin rush; the others count as slots. In each block of
        // RandomCourseInterval + RandomCourseCountPer slots, CourseList's courses come in order, then
        // RandomCourseCountPer random ones, drawn once per run (ResetRandomCourses draws anew).
        private CourseData GetCourseData(int slot)
        {
            var list = CourseList.Instance.courses;
            int inOrder = Constants.Instance.RandomCourseInterval, random = Constants.Instance.RandomCourseCountPer;
            // For example, with 3 in-order and 2 random per block, the block size is 5. Slot 7 is
            // block 1, position 2, and gives list[5 % count]. Slot 8 is position 3 and gives
            // random draw 1*2+3-3 = 2.
            int block = slot / (inOrder + random), pos = slot % (inOrder + random);
            if (pos < inOrder)
            {
                // The in-order courses wrap around the list through the modulo.
                return list[(block * inOrder + pos) % list.Count];
            }
            int drawn = block * random + pos - inOrder;
            // Draws are made only up to the one needed and are kept, so one slot gives the same
            // course for the whole run. Draws may repeat a course.
            while (randomCourses.Count <= drawn)
            {
                randomCourses.Add(Random.Range(0, list.Count));
            }
            return list[randomCourses[drawn]];
        }

        public void LoadNextCourse()
        {
            int trackIndex = nextTrackIndex++;
            var position = Vector3.zero;
            var angle = Vector3.zero;
            if (courses.Count > 0)
            {
                position = courses[courses.Count - 1].Data.nextPosition;
                angle = courses[courses.Count - 1].Data.nextAngle;
            }

            var course = new GameObject("Course " + trackIndex).AddComponent<Course>();
            int coinRushInterval = Constants.Instance.coinRushInterval;
            // Track 0 is never a coin rush.
            if (trackIndex > 0 && trackIndex % coinRushInterval == 0)
            {
                course.LoadCoinRush(position, angle, tileSetIndex);
            }
            else
            {
                // The slot is the track index minus the coin rushes before it. With an interval of
                // 5, track 4 is slot 4, track 5 is a rush, and track 6 is slot 5.
                course.Load(GetCourseData(trackIndex - trackIndex / coinRushInterval), position, angle, tileSetIndex);
            }
            course.TrackIndex = trackIndex;
            courses.Add(course);

            // The car has just reached the course before this one; courses two behind that are done with.
            while (courses[0].TrackIndex < trackIndex - 2)
            {
                // For example, loading track 5 removes tracks below 3 and leaves 3, 4 and 5.
                RemoveFirstCourse();
            }
        }

        private void RemoveFirstCourse()
        {
            // The course's objects are cleared before its GameObject is destroyed.
            courses[0].ClearObjects(true);
            Destroy(courses[0].gameObject);
            courses.RemoveAt(0);
        }

        public void ChangeCourseColor(int tileSetIndex)
        {
            // The set is stored so that courses loaded later use it too.
            this.tileSetIndex = tileSetIndex;
            foreach (var course in courses)
            {
                course.ChangeTileColor(tileSetIndex);
            }
        }

        public void SetTestCourse(int index)
        {
            ClearCources();
            var data = CourseList.Instance.courses[index];
            var course = new GameObject("Test Course " + index).AddComponent<Course>();
            course.Load(data, Vector3.zero, Vector3.zero, tileSetIndex);
            // Only the test course gets a goal post. Because nextTrackIndex becomes 1, the next
            // LoadNextCourse attaches to it as track 1.
            course.SetGoalPost(GoalPostPrefab, data.nextAngle);
            courses.Add(course);
            nextTrackIndex = 1;
        }
    }
}
