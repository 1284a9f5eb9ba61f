/*
 * Builds the whole game scene in code, plus blank prefabs, clips, textures and materials, and
 * hands them to the game's components; Load passes Build to Engine.Load. Build first fills
 * Constants with tile, coin, obstacle and vehicle prefabs. It then creates the scene objects in a
 * set order: the data manager and its loader, the track manager, the cameras, the background, the
 * UI tree from BuildUI, and last the GameManager that receives the cameras and the UI. Components
 * whose fields are private are filled through Set, which uses reflection. The small helpers at the
 * end make child objects, colliders, renderers, UI panels, labels and buttons.
 */
using System;
using System.Linq;
using System.Reflection;
using MoreMountains.HighroadEngine;
using Outrun;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does what Unity's editor and scene file do for the game: makes the game scene's objects with their fields set,
/// and blank placeholder prefabs, clips and textures, placed into the loaded Constants and TrackManager.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Unity's NameToLayer returns -1 for an unknown layer name, so these three names must exist in
    /// the project's layer settings.
    /// </summary>
    static readonly int Ground = LayerMask.NameToLayer("Ground");
    static readonly int Actors = LayerMask.NameToLayer("Actors");
    static readonly int Vehicles = LayerMask.NameToLayer("Vehicles");
    /// <summary>
    /// Shared by the GameManager and both game cameras, which sit at this point plus their offsets.
    /// </summary>
    static readonly Vector3 StartPosition = new Vector3(0, 0, -8);

    public static void Load() => Engine.Load(Build);

    static void Build()
    {
        var constants = Constants.Instance;
        // Makes one tile prefab for each name of GroundTile.Direction. Enum.GetNames returns the
        // names in value order, so the array follows the enum's order.
        constants.TilePrefabs = Enum.GetNames(typeof(GroundTile.Direction)).Select(TilePrefab).ToArray();
        constants.CoinPrefab = CoinPrefab();
        // Makes four obstacle prefabs, "Obstacle 0" to "Obstacle 3".
        constants.StaticObstacles = Enumerable.Range(0, 4).Select(i => Prefab("Obstacle " + i, typeof(ObstacleObject))).ToArray();
        // Each box is 4 units on every side and centred 2 up, so its bottom rests on y = 0.
        foreach (var o in constants.StaticObstacles) Box(o, new Vector3(0, 2, 0), new Vector3(4, 4, 4));
        // Every vehicle entry in Constants gets a new prefab built from its id, replacing any
        // prefab it already had.
        foreach (var v in constants.vehicles) v.prefab = VehiclePrefab(v.id);

        // The first object: the data manager, with the loader that wakes after it.
        var data = new GameObject("GameDataManager");
        // Set writes the private field directly. Resources.Load returns null if there is no
        // "locale" asset.
        Set(data.AddComponent<GameDataManager>(), "localeAsset", Resources.Load<TextAsset>("locale"));
        data.AddComponent<GameLoader>();

        var goalPost = Prefab("GoalPost");
        goalPost.tag = "Finish";
        // A trigger 20 wide, 4 high and 2 deep whose bottom rests on y = 0, tagged "Finish".
        Box(goalPost, new Vector3(0, 2, 0), new Vector3(20, 4, 2)).isTrigger = true;
        new GameObject("TrackManager").AddComponent<TrackManager>().GoalPostPrefab = goalPost;

        // Each rotation aims its camera at StartPosition. The top camera sits 40 up and 30 back,
        // and atan(40/30) ≈ 53.1°. The isometric camera sits 28 up and √(20²+20²) ≈ 28.3 away
        // across the ground, at 45° yaw, and atan(28/28.3) ≈ 44.7°.
        var cameras = new[]
        {
            GameCamera("Isometric Camera", new Vector3(-20, 28, -20), Quaternion.Euler(44.7f, 45, 0)),
            GameCamera("Top Camera", new Vector3(0, 40, -30), Quaternion.Euler(53.1f, 0, 0)),
        };

        var background = new GameObject("Background").AddComponent<Background>();
        background.transform.position = new Vector3(0, -40, 0);
        // Three clouds at local (0,0,0), (20,0,20) and (40,0,40). All three lie inside the scroll
        // range set below, -30 to 60 on x and z.
        background.objects = Enumerable.Range(0, 3).Select(i => Child(background.gameObject, "Cloud " + i, new Vector3(i * 20, 0, i * 20)).transform).ToArray();
        background.scrollMin = new Vector3(-30, 0, -30);
        background.scrollMax = new Vector3(60, 0, 60);
        background.speed = 10;

        // The UI is built before the GameManager exists, because the GameManager below needs it in
        // gm.ui.
        var ui = BuildUI();

        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.StartPosition = StartPosition;
        gm.DynamicCameras = true;
        gm.CameraControllers = cameras;
        gm.ui = ui;
        // The music source sits on the GameManager's own object.
        gm.bgmSource = gm.gameObject.AddComponent<AudioSource>();
        gm.bgmClips = new[] { Clip("bgm 1"), Clip("bgm 2") };
        // Every public field of GameManager typed AudioClip gets a blank clip named after the
        // field. bgmClips is an array, so this loop does not touch it.
        foreach (var f in typeof(GameManager).GetFields().Where(f => f.FieldType == typeof(AudioClip))) f.SetValue(gm, Clip(f.Name));
        gm.DestroyFX = Prefab("DestroyFX");
        gm.CollectCoinFX = Prefab("CollectCoinFX");
        gm.ShieldFX = Prefab("ShieldFX");
    }

    static UIGame BuildUI()
    {
        // A parent of null makes the canvas a root object.
        var canvas = Panel(null, "Canvas");
        var ui = canvas.AddComponent<UIGame>();
        var floating = Prefab("FloatingText");
        Set(floating.AddComponent<FloatingText>(), "text", floating.AddComponent<Text>());
        // The floating-text prefab, with its Text filled in, is set by reflection so the field is
        // reached even if it is not public.
        Set(ui, "FloatingTextPrefab", floating);

        ui.titleText = Label(canvas, "Title");
        var end = Panel(canvas, "EndGamePanel");
        ui.endGamePanel = (RectTransform)end.transform;
        ui.startButton = NewButton(end, "StartButton");
        ui.lastScoreText = Label(end, "LastScore");
        ui.bestScoreLabel = Label(end, "BestScoreLabel");
        ui.bestScoreText = Label(end, "BestScore");
        // The animator is stored so the UI can play it. The animators added to the select-vehicle
        // button and to the extra-score text are only attached, not stored.
        ui.bestScoreAnim = ui.bestScoreText.gameObject.AddComponent<Animator>();
        ui.selectVehicleButton = NewButton(end, "SelectVehicleButton").gameObject;
        ui.selectVehicleButton.AddComponent<Animator>();
        ui.startGameCountdown = Label(canvas, "Countdown");
        ui.scoreText = Label(canvas, "Score");
        ui.extraScoreText = Label(canvas, "ExtraScore");
        ui.extraScoreText.gameObject.AddComponent<Animator>();
        ui.pauseButton = NewButton(canvas, "PauseButton").gameObject;
        ui.cameraChangeButton = NewButton(canvas, "CameraChangeButton");
        ui.controls = Panel(canvas, "Controls");
        ui.controls.AddComponent<CanvasGroup>();
        ui.fadeScreen = Panel(canvas, "FadeScreen").AddComponent<CanvasGroup>();

        var coin = Panel(canvas, "Coin").AddComponent<UICoin>();
        Set(coin, "coinText", Label(coin.gameObject, "Coins"));
        Set(coin, "changeText", Label(coin.gameObject, "CoinChange"));
        ui.coin = coin;
        ui.getMoreCoinButton = NewButton(canvas, "GetMoreCoinButton").gameObject;
        // The collect-coin button's RectTransform is stored. The two empty panels below only mark
        // the anchored positions (0,-400) and (300,800).
        ui.collectCoinButton = (RectTransform)NewButton(canvas, "CollectCoinButton").transform;
        ui.collectCoinText = Label(ui.collectCoinButton.gameObject, "CollectCoinText");
        ui.collectCoinPositionOnTitle = (RectTransform)Panel(canvas, "CollectCoinOnTitle").transform;
        ui.collectCoinPositionOnTitle.anchoredPosition = new Vector2(0, -400);
        ui.collectCoinPositionOnVehicles = (RectTransform)Panel(canvas, "CollectCoinOnVehicles").transform;
        ui.collectCoinPositionOnVehicles.anchoredPosition = new Vector2(300, 800);

        var cont = Panel(canvas, "ContinueScreen").AddComponent<ContinueScreen>();
        cont.countdownText = Label(cont.gameObject, "ContinueCountdown");
        cont.costText = Label(cont.gameObject, "ContinueCost");
        cont.coinButton = NewButton(cont.gameObject, "ContinueCoinButton");
        cont.videoButton = NewButton(cont.gameObject, "ContinueVideoButton");
        ui.continueScreen = cont;
        ui.pausedScreen = Panel(canvas, "PausedScreen");
        var daily = Panel(canvas, "DailyRewardScreen").AddComponent<DailyRewardScreen>();
        daily.dayText = Label(daily.gameObject, "DailyDay");
        daily.rewardText = Label(daily.gameObject, "DailyReward");
        ui.dailyRewardScreen = daily;

        // The carousel: the swiper's camera rig moves along a row of models, far from the track.
        var carousel = new GameObject("Carousel");
        carousel.transform.position = new Vector3(1000, 0, 0);
        var row = Child(carousel, "Display", Vector3.zero).transform;
        var rig = Child(carousel, "Rig", Vector3.zero).transform;
        // Far enough back that the neighbours of the centred model are on screen too.
        var selectCamera = Child(rig.gameObject, "VehicleSelectCamera", new Vector3(0, 4, -24)).AddComponent<Camera>();
        selectCamera.transform.localRotation = Quaternion.Euler(7, 0, 0);
        // The selection camera stays off until the vehicle selection is shown. The selection panel
        // below also starts inactive.
        selectCamera.gameObject.SetActive(false);
        var select = Panel(canvas, "VehicleSelectUI", false).AddComponent<VehicleSelectUI>();
        var swiper = Panel(select.gameObject, "Swiper").AddComponent<CharacterSwiper>();
        Set(swiper, "swiperCamera", selectCamera);
        Set(swiper, "target", rig);
        Set(swiper, "display", row);
        // A mask with only the Vehicles layer bit set. For example, if Vehicles is layer 10, the
        // mask is 1024.
        Set(swiper, "vehicleLayer", (LayerMask)(1 << Vehicles));
        // The swiper's ray starts at the centre of the viewport.
        Set(swiper, "rayPosition", new Vector2(0.5f, 0.5f));
        // The last model's x position. For example, with 5 vehicles and a spacing of 10, viewMax.x
        // is 40.
        swiper.viewMax = new Vector3((Constants.Instance.vehicles.Count - 1) * select.spacing, 0, 0);
        // The stage behind the models, on their layer, so the swiper's drag rays hit something all along the row.
        var backdrop = Child(carousel, "Backdrop", Vector3.zero);
        backdrop.layer = Vehicles;
        // The box is centred on the middle of the row, 6 units behind it, and reaches 30 units
        // past each end. With viewMax.x = 40 it is centred at (20,0,6) and is 100 by 80 by 1,
        // covering x from -30 to 70.
        Box(backdrop, new Vector3(swiper.viewMax.x / 2, 0, 6), new Vector3(swiper.viewMax.x + 60, 80, 1));
        select.swiper = swiper;
        select.display = row;
        select.nameText = Label(select.gameObject, "VehicleName");
        select.pickButton = NewButton(select.gameObject, "PickButton");
        select.pickCostText = Label(select.pickButton.gameObject, "PickCost");
        ui.vehicleSelectUI = select;
        ui.vehicleSelectCamera = selectCamera;

        var stage = new GameObject("NewVehicleStage");
        // A second stage at x = 2000, away from both the track and the carousel.
        stage.transform.position = new Vector3(2000, 0, 0);
        var newVehicleCamera = Child(stage, "NewVehicleCamera", new Vector3(0, 3, -10)).AddComponent<Camera>();
        newVehicleCamera.gameObject.SetActive(false);
        var newVehicle = Panel(canvas, "NewVehicleUI", false).AddComponent<NewVehicleUI>();
        newVehicle.display = stage.transform;
        newVehicle.nameText = Label(newVehicle.gameObject, "NewVehicleName");
        ui.newVehicleUI = newVehicle;
        ui.newVehicleCamera = newVehicleCamera;

        var shop = Panel(canvas, "ShopUI", false).AddComponent<ShopUI>();
        shop.listText = Label(shop.gameObject, "ShopList");
        ui.shop = shop;
        // Wire looks up the Button on each of these objects; each one was made by NewButton, so it
        // has one.
        Wire(ui.getMoreCoinButton, shop.Show);
        Wire(ui.collectCoinButton.gameObject, ui.OnCollectCoinByAdsButtonClick);
        Wire(ui.pauseButton, ui.OnPauseButtonClick);
        Wire(ui.selectVehicleButton, ui.OnChangeButtonClick);
        var itemShop = Panel(canvas, "ItemShop", false).AddComponent<ItemShop>();
        itemShop.listText = Label(itemShop.gameObject, "ItemList");
        ui.itemShop = itemShop;
        var settings = Panel(canvas, "SettingsUI", false).AddComponent<SettingsUI>();
        settings.musicText = Label(settings.gameObject, "Music");
        settings.soundText = Label(settings.gameObject, "Sound");
        settings.languageText = Label(settings.gameObject, "Language");
        ui.settings = settings;
        ui.creditUI = Panel(canvas, "Credits", false);
        // The only label given text at build time. Every other label starts empty.
        Label(ui.creditUI, "CreditsText", "Made with placeholder art.");
        ui.confirmDialog = Dialog(canvas, "ConfirmDialog");
        ui.alertDialog = Dialog(canvas, "AlertDialog");

        ui.devScreen = Panel(canvas, "DevScreen");
        ui.testCourseText = Label(ui.devScreen, "TestCourse");
        // One ItemIcon under the canvas for each ItemDataType value (three in all), each with a
        // status label named after the item.
        ui.itemIcons = Enum.GetValues(typeof(ItemDataType)).Cast<ItemDataType>().Select(item =>
        {
            var icon = Panel(canvas, "ItemIcon " + item).AddComponent<ItemIcon>();
            icon.item = item;
            icon.statusText = Label(icon.gameObject, "ItemStatus " + item);
            return icon;
        }).ToArray();
        return ui;
    }

    /// <summary>
    /// Both dialogs start inactive and get a title label and a message label named after the
    /// dialog.
    /// </summary>
    static ConfirmUI Dialog(GameObject canvas, string name)
    {
        var dialog = Panel(canvas, name, false).AddComponent<ConfirmUI>();
        dialog.titleText = Label(dialog.gameObject, name + "Title");
        dialog.messageText = Label(dialog.gameObject, name + "Message");
        return dialog;
    }

    static CameraController GameCamera(string name, Vector3 offset, Quaternion rotation)
    {
        var go = new GameObject(name) { tag = "MainCamera" };
        go.AddComponent<Camera>();
        go.transform.rotation = rotation;
        // The camera starts at StartPosition plus the offset, and the controller keeps the same
        // offset.
        go.transform.position = StartPosition + offset;
        var controller = go.AddComponent<CameraController>();
        controller.Offset = offset;
        return controller;
    }

    static GameObject TilePrefab(string direction)
    {
        var tile = Prefab("Tile " + direction, typeof(GroundTile));
        tile.layer = Ground;
        // A 20 by 20 ground slab, 1 unit thick and centred at y -0.5, so its top is y = 0.
        Box(tile, new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
        var component = tile.GetComponent<GroundTile>();
        var checkpoint = Child(tile, "checkpoint", Vector3.zero);
        // The checkpoint is a trigger 8 by 8 wide and 4 high on its own child object, and that
        // child is stored on the tile.
        Box(checkpoint, new Vector3(0, 2, 0), new Vector3(8, 4, 8)).isTrigger = true;
        Set(component, "checkpoint", checkpoint);
        Set(component, "tileRenderer", Renderer(tile, "TileMesh"));
        Set(component, "roadRenderer", Renderer(tile, "RoadMesh"));
        Set(component, "fence", Child(tile, "Fence", Vector3.zero));
        // A white material with alpha 0.3.
        Set(component, "transparentMaterial", new Material { name = "Transparent", color = new Color(1, 1, 1, 0.3f) });
        return tile;
    }

    static GameObject CoinPrefab()
    {
        var coin = Prefab("Coin", typeof(Coin));
        // A 2-unit trigger cube centred on the coin.
        Box(coin, Vector3.zero, new Vector3(2, 2, 2)).isTrigger = true;
        var component = coin.GetComponent<Coin>();
        component.coinRenderer = Renderer(coin, "CoinMesh");
        // Two blank textures, in the order "Coin" then "GoldCoin".
        component.textures = new[] { new Texture { name = "Coin" }, new Texture { name = "GoldCoin" } };
        return coin;
    }

    static GameObject VehiclePrefab(string id)
    {
        // Rigidbody and VehicleAI are added first, then the controller and the behaviour below.
        var car = Prefab(id, typeof(Rigidbody), typeof(VehicleAI));
        car.layer = Actors;
        // The box is 2 wide, 1.5 high and 4 long, centred 1 up, so its bottom is at y = 0.25.
        Box(car, new Vector3(0, 1, 0), new Vector3(2, 1.5f, 4));
        var controller = car.AddComponent<MyCarController>();
        controller.MaximumVelocity = 25;
        controller.SteeringSpeed = 150;
        var engine = car.AddComponent<AudioSource>();
        // A looping blank clip named from the vehicle id plus " engine", given to MyCarBehaviour
        // as its engine sound.
        engine.clip = Clip(id + " engine");
        engine.loop = true;
        car.AddComponent<MyCarBehaviour>().engineSound = engine;
        return car;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        var go = Engine.Prefab(name);
        // Components are added in the order they are passed.
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        // With worldPositionStays false, the next line's position is relative to the parent.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }

    static MeshRenderer Renderer(GameObject parent, string name)
    {
        var renderer = Child(parent, name, Vector3.zero).AddComponent<MeshRenderer>();
        // Each renderer gets its own new material named after the child object.
        renderer.sharedMaterial = new Material { name = name };
        return renderer;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static GameObject Panel(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // With a null parent, the panel becomes a root object.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        // Panels made inactive here stay hidden until code shows them.
        go.SetActive(active);
        return go;
    }

    static Text Label(GameObject parent, string name, string text = "")
    {
        var label = Panel(parent, name).AddComponent<Text>();
        // An empty label is left out of Program's "show" output.
        label.text = text;
        return label;
    }

    /// <summary>
    /// Throws NullReferenceException if the object has no Button.
    /// </summary>
    static void Wire(GameObject button, UnityEngine.Events.UnityAction call) => button.GetComponent<Button>().onClick.AddListener(call);

    static Button NewButton(GameObject parent, string name) => Panel(parent, name).AddComponent<Button>();

    /// <summary>Sets a field as the inspector does, private [SerializeField] ones included.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
