/*
 * Shows a still model of one vehicle with its localized name in a "vehicle.new" line. Confirming
 * hides the panel, destroys the model and returns to the title menu.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a newly gained vehicle, then goes back to the title.
/// </summary>
public class NewVehicleUI : MonoBehaviour
{
    public Transform display;
    public Text nameText;

    GameObject model;

    public void Show(int picked)
    {
        gameObject.SetActive(true);
        // A model left from an earlier Show is destroyed first, so only one model is shown.
        if (model) Destroy(model);
        var vehicle = Constants.Instance.vehicles[picked];
        model = VehicleSelectUI.SpawnModel(vehicle, display);
        model.transform.localPosition = Vector3.zero;
        nameText.text = Locale.Get("vehicle.new", vehicle.GetFullName());
    }

    public void OnConfirm()
    {
        gameObject.SetActive(false);
        if (model) Destroy(model);
        GameManager.Instance.ui.GoTitleMenu();
    }
}
