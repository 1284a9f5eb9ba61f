/*
 * A vehicle carousel. Show builds a row of still models along x, tags each with its vehicle index
 * and hands the focused one to the swiper. Picking an owned vehicle selects and saves it, and
 * locked ones only show a locked label. The pick button spends coins through GameDataManager and
 * passes the result to the new-vehicle screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The vehicle carousel: one model per vehicle, owned ones selectable, a random pick for coins.
/// </summary>
public class VehicleSelectUI : MonoBehaviour
{
    public CharacterSwiper swiper;
    public Transform display;
    public float spacing = 6f;
    public Text nameText;
    public Button pickButton;
    public Text pickCostText;

    readonly List<GameObject> models = new List<GameObject>();

    void Awake()
    {
        // The listener is added once, in Awake, so repeated Shows do not stack listeners.
        pickButton.onClick.AddListener(Pick);
    }

    /// <summary>
    /// A still model of the vehicle under parent: the prefab is the playable car, so its scripts stay off.
    /// </summary>
    public static GameObject SpawnModel(VehicleData vehicle, Transform parent)
    {
        var model = Instantiate(vehicle.prefab, parent);
        // Inactive children are included, so no script in the copy stays enabled.
        foreach (var behaviour in model.GetComponentsInChildren<MonoBehaviour>(true))
        {
            behaviour.enabled = false;
        }
        return model;
    }

    public void Show(int index)
    {
        gameObject.SetActive(true);
        ClearModels();

        var vehicles = Constants.Instance.vehicles;
        // Every child of each model is moved to the Vehicles layer, not just the root.
        int layer = LayerMask.NameToLayer("Vehicles");
        VehicleInfo focus = null;
        for (int i = 0; i < vehicles.Count; i++)
        {
            var model = SpawnModel(vehicles[i], display);
            // Models are spaced along x: with a spacing of 6, vehicle 2 sits at x 12.
            model.transform.localPosition = new Vector3(i * spacing, 0, 0);
            foreach (var t in model.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
            var info = model.AddComponent<VehicleInfo>();
            info.index = i;
            // If no vehicle has the given index, focus stays null when it is passed to the swiper.
            if (i == index) focus = info;
            models.Add(model);
        }

        // The callback is set before SelectVehicle, so any selection reported during that call
        // reaches this panel.
        swiper.onSelectedVehicle = OnSelectedVehicle;
        swiper.SelectVehicle(focus);
        RefreshPickButton();
    }

    void OnSelectedVehicle(VehicleInfo info)
    {
        var data = GameDataManager.Instance;
        // A locked vehicle only changes the label. It is neither selected nor saved.
        if (!data.HaveVehicle(info.index))
        {
            nameText.text = Locale.Get("vehicle.locked");
            return;
        }
        nameText.text = Constants.Instance.vehicles[info.index].GetFullName();
        data.SelectVehicle(info.index);
        data.AutoSave();
    }

    void RefreshPickButton()
    {
        var data = GameDataManager.Instance;
        pickCostText.text = Locale.Get("vehicle.pick", data.GetPickCost());
        // The button is enabled only when the player can pay and some pickable vehicle is still
        // missing.
        pickButton.interactable = data.CanPickByCoin() && !data.HasAllPickableVehicles();
    }

    void Pick()
    {
        var data = GameDataManager.Instance;
        // The save is forced at once, and the carousel closes before the new-vehicle screen shows
        // the pick.
        int picked = data.PickAndAddVehicle();
        data.AutoSave(true);
        Close();
        GameManager.Instance.ui.ShowNewVehicle(picked);
    }

    public void BackToMenu()
    {
        Close();
        GameManager.Instance.ui.GoTitleMenu();
    }

    void Close()
    {
        ClearModels();
        gameObject.SetActive(false);
    }

    void ClearModels()
    {
        foreach (var model in models)
        {
            Destroy(model);
        }
        // Destroy only takes effect at the end of the frame, but the list is cleared at once, so a
        // following Show starts from an empty list.
        models.Clear();
    }
}
