/*
 * Holds every authored course in one ScriptableSingleton asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class CourseList : ScriptableSingleton<CourseList>
{
    public List<CourseData> courses;
}
