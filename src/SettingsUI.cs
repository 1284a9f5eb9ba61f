/*
 * A settings panel whose music and sound switches are ints in PlayerPrefs, where a missing key
 * counts as on. Each switch is saved at once, GameManager is told to update the sound manager, and
 * the labels are redrawn.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Music and sound switches, language, progress reset and credits.
/// </summary>
public class SettingsUI : MonoBehaviour
{
    public Text musicText;
    public Text soundText;
    public Text languageText;

    public void Show()
    {
        gameObject.SetActive(true);
        Refresh();
    }

    void Refresh()
    {
        // The default of 1 makes an unset key read as on.
        musicText.text = Locale.Get(PlayerPrefs.GetInt(PrefsKeys.musicOn, 1) > 0 ? "settings.music_on" : "settings.music_off");
        soundText.text = Locale.Get(PlayerPrefs.GetInt(PrefsKeys.sfxOn, 1) > 0 ? "settings.sound_on" : "settings.sound_off");
        languageText.text = Locale.Get("settings.language");
    }

    public void ToggleMusic()
    {
        Toggle(PrefsKeys.musicOn);
    }

    public void ToggleSound()
    {
        Toggle(PrefsKeys.sfxOn);
    }

    void Toggle(string key)
    {
        // Any positive value becomes 0, and 0 or a negative value becomes 1. For example, an unset
        // key goes from 1 to 0.
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 1) > 0 ? 0 : 1);
        PlayerPrefs.Save();
        GameManager.Instance.UpdateSoundManager();
        Refresh();
    }

    public void SetLanguage(string lang)
    {
        Locale.SetLang(lang, true);
        Refresh();
    }

    public void ResetProgress()
    {
        var ui = GameManager.Instance.ui;
        // Nothing is reset unless the player confirms. The callback then wipes the data, redraws
        // the coin count, shows the end screen and readies a new game.
        ui.Confirm(Locale.Get("settings.reset"), Locale.Get("settings.reset_confirm"), () =>
        {
            GameDataManager.Instance.ResetData();
            ui.UpdateCoin(GD.Coin);
            ui.ShowEndGameScreen();
            GameManager.Instance.ReadyGame(true);
            Refresh();
        });
    }

    public void ShowCredits()
    {
        GameManager.Instance.ui.creditUI.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
