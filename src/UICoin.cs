/*
 * Shows a coin total in one text field and a short-lived signed change in a second one.
 * ShowWithChange first displays the pre-change total, then starts two coroutines at once: one
 * counts the number toward the new total, and the other shows the change, holds it, then fades it
 * out. Show resets the change text and activates the object, so it is the entry point for both
 * paths.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UICoin : MonoBehaviour
{
  [SerializeField]
  private Text coinText;
  [SerializeField]
  private Text changeText;

  void Awake()
  {
    changeText.text = string.Empty;
  }

  public void Show(int coin)
  {
    coinText.text = string.Format("{0:d}", coin);
    changeText.text = string.Empty;

    gameObject.SetActive(true);
  }

  public void ShowWithChange(int coin, int changes)
  {
    if (0 != changes)
    {
      // The starting value is the total before the change. For example, coin 120 with changes 20
      // shows 100 first and then counts up to 120.
      int before = coin - changes;
      Show(before);
      ShowChange(changes);

      StartCoroutine(CoShowCoin(before, coin));
    }
    else
    {
      Show(coin);
    }
  }

  private IEnumerator CoShowCoin(int before, int after, float duration = 0.5f)
  {
    // コイン増加のアニメーション時間を調整
    if (10 > Mathf.Abs(before - after)) duration = 0.5f;

    // 増加/減少するコインの数値を演出表現のために補間する
    float t = 0;
    while (t < duration)
    {
      // The cast truncates each interpolated value. The loop can end before t/duration reaches 1,
      // so the exact final total is written after the loop.
      int current = (int)Mathf.Lerp(before, after, t / duration);
      t += Time.deltaTime;
      coinText.text = string.Format("{0:d}", current);
      yield return new WaitForFixedUpdate();
    }
    coinText.text = string.Format("{0:d}", after);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }

  private void ShowChange(int value)
  {
    if (0 == value)
    {
      changeText.text = string.Empty;
    }
    else
    {
      StartCoroutine(CoChangeCoin(value));
    }
  }

  private IEnumerator CoChangeCoin(int value, float duration = 3)
  {
    if (0 < value)
    {
      changeText.text = string.Format("+{0}", value);
      changeText.color = Color.yellow;
    }
    else
    {
      // A negative value already prints its own minus sign, so only positive values get a "+"
      // prefix.
      changeText.text = string.Format("{0}", value);
      changeText.color = Color.red;
    }
    // With the default duration of 3, the text stays fully opaque for 1.5 s and then fades over
    // the remaining 1.5 s.
    yield return new WaitForSeconds(duration * 0.5f);

    duration *= 0.5f;
    float t = 0;
    Color color = changeText.color;
    while (t < duration)
    {
      t += Time.deltaTime;
      // Lerp clamps its factor, so an overshooting t still gives an alpha of 0.
      color.a = Mathf.Lerp(1f, 0, t / duration);
      changeText.color = color;
      yield return new WaitForFixedUpdate();
    }
    changeText.text = string.Empty;
  }
}
