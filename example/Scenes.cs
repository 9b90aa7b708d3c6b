/*
 * Builds in code the scenes and prefabs the game scripts expect. Start registers the menu, each
 * world-level scene and four UI prefabs under their load names, then loads scene 0. Each builder
 * makes GameObjects through Make, wires buttons to the scripts' methods and writes inspector
 * fields by reflection through Set, so the objects' names and nesting are what the scripts find by
 * FindChild and tag. Level lays the course along -x on a floor and puts each hazard at one of the
 * fixed places far off it.
 */
using System;
using System.Reflection;
using Assets.Scripts.Objects;
using Assets.Scripts.Player;
using Assets.Scripts.Tutorials;
using Assets.Scripts.UI;
using Assets.Scripts.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The host's part that Unity's editor would hold: the scenes and prefabs as builders that make
    /// just the objects, children and inspector values that the scripts look up.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Each place lies outside the level's floor, which spans x from -50 to 10 and z from -10
        /// to 10, so a ball rolling straight along -x never meets a hazard.
        /// </summary>
        public static readonly Vector3 TurretPlace = new Vector3(30, 0.5f, 0);
        public static readonly Vector3 MinePlace = new Vector3(30, 0.5f, 30);
        public static readonly Vector3 WindPlace = new Vector3(-30, 0.5f, 30);
        public static readonly Vector3 CubePlace = new Vector3(-30, 0.5f, -30);
        public static readonly Vector3 PlatformPlace = new Vector3(30, 0.5f, -30);

        /// <summary>Points the save folder at the given one, registers everything, loads the menu.</summary>
        public static void Start(string dataPath)
        {
            // Set before any scene is registered or loaded, so everything that reads the save path
            // sees the given folder.
            Application.persistentDataPath = dataPath;
            SceneManager.Register("Menu", () => Menu(false));
            for (int world = 0; world < LevelTransit.SettingLevelCount.Length; world++)
                for (int level = 1; level <= LevelTransit.SettingLevelCount[world]; level++)
                {
                    // Names run "0-1", "0-2" and so on; name is declared inside the loop so each
                    // registered lambda keeps its own value rather than the last one.
                    var name = world + "-" + level;
                    SceneManager.Register(name, () => Level(name));
                }
            Resources.Register("UI/Prefabs/DifficultChose", DifficultChose);
            Resources.Register("UI/Prefabs/ClosePanel", ClosePanel);
            Resources.Register("UI/Prefabs/Leadeboard/LeaderBoardPanel", LeaderBoardPanel);
            Resources.Register("UI/Prefabs/Leadeboard/ScoreElement", ScoreElement);
            // Loads the menu, the first scene registered above.
            SceneManager.LoadScene(0);
        }

        /// <summary>
        /// A null parent leaves the object at the root; false keeps its local position, rotation
        /// and scale rather than preserving world ones.
        /// </summary>
        public static GameObject Make(string name, Transform parent = null, params Type[] components)
        {
            var gameObject = new GameObject(name, components);
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        /// <summary>An inspector value, private ones too.</summary>
        public static void Set(object target, string field, object value)
        {
            // Looks up an instance field on the runtime type, public or not; GetField returns null
            // for a name it cannot find there, so an unknown field name fails with
            // NullReferenceException here.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Loads from Art/ and gives audio and animation clips a length, 0.4 unless stated, since
        /// timing code such as the banner's Invoke reads clip.length.
        /// </summary>
        private static T Art<T>(string name, float length = 0.4f) where T : UnityEngine.Object
        {
            var art = Resources.Load<T>("Art/" + name);
            if (art is AudioClip clip) clip.length = length;
            if (art is AnimationClip animation) animation.length = length;
            return art;
        }

        private static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            var button = Make(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        private static Text Text(string name, Transform parent)
        {
            return Make(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        }

        private static Transform Canvas()
        {
            var canvas = Make("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
            ((RectTransform)canvas).sizeDelta = new Vector2(1280, 720);
            // The EventSystem has only a plain Transform, which is how Program's panel listing
            // tells it apart from the panels.
            Make("EventSystem", canvas);
            return canvas;
        }

        private static void Camera()
        {
            // The MainCamera tag is what Camera.main looks for.
            Make("Main Camera", null, typeof(Camera)).tag = "MainCamera";
        }

        public static MainMenu Menu(bool showPlayLevelAsBackground)
        {
            Camera();
            Canvas();
            var menu = Make("MainMenu").AddComponent<MainMenu>();
            // Set writes these by field name, whether or not they are public.
            Set(menu, "showPlayLevelAsBackground", showPlayLevelAsBackground);
            Set(menu, "clickClip", Art<AudioClip>("Click"));
            var root = menu.transform;

            var social = Make("SocialPanel", root, typeof(RectTransform)).transform;
            Text("Version", social);
            foreach (var link in new[] { "WebSite", "Feedback" })
            {
                var button = Button(link, social);
                // button is declared per iteration, so each link's listener passes its own button
                // to OpenUrl.
                button.onClick.AddListener(() => menu.OpenUrl(button));
            }

            var main = Make("MainMenuPanel", root, typeof(RectTransform)).transform;
            Button("Play", main, () => menu.ShowLevels(true));
            Button("Settings", main, () => menu.ShowSettings(true));
            Button("About", main, () => menu.ShowAbout(true));
            Button("Exit", main, menu.ExitGame);
            Button("OpenLevels", main, menu.OpenLevels);

            var settings = Make("SettingsPanel", root, typeof(RectTransform)).transform;
            foreach (var slider in new[] { "SvfValue", "MusicVolume", "LanguageSlider", "DifficultSlider" })
                Text("Label", Make(slider, settings, typeof(RectTransform), typeof(Slider)).transform);
            // The slider value is dropped; the menu's handlers take no argument.
            settings.FindChild("LanguageSlider").GetComponent<Slider>().onValueChanged.AddListener(value => menu.LangSliderChangeValue());
            settings.FindChild("DifficultSlider").GetComponent<Slider>().onValueChanged.AddListener(value => menu.DifficultSliderChangeValue());
            Button("Save", settings, menu.SaveSettings);
            Button("Back", settings, () => menu.ShowSettings(false));

            Button("Back", Make("AboutPanel", root, typeof(RectTransform)).transform, () => menu.ShowAbout(false));

            var levels = Make("LevelPanel", root, typeof(RectTransform)).transform;
            Button("Back", levels, () => menu.ShowLevels(false));
            Button("Previous", levels, () => menu.NextLevel(false));
            Button("Next", levels, () => menu.NextLevel(true));
            var panels = Make("LevelPanels", levels, typeof(RectTransform)).transform;
            // One hidden panel per world, named by its number, holding a Leaders button, a Lock, a
            // Score text and one button per level named from 1 up, each with its own hidden Lock.
            for (int world = 0; world < LevelTransit.SettingLevelCount.Length; world++)
            {
                var panel = Make(world.ToString(), panels, typeof(RectTransform)).transform;
                panel.gameObject.SetActive(false);
                Button("Leaders", panel);
                Make("Lock", panel).SetActive(false);
                Text("Score", panel);
                for (int level = 1; level <= LevelTransit.SettingLevelCount[world]; level++)
                    Make("Lock", Button(level.ToString(), panel).transform).SetActive(false);
            }
            return menu;
        }

        private static GameObject DifficultChose()
        {
            var panel = Make("DifficultChose", null, typeof(RectTransform), typeof(SelectDifficultPanel));
            // One button per DifficultLevel name, so the buttons always match the enum.
            foreach (var difficult in Enum.GetNames(typeof(Assets.Scripts.Managers.SaveManager.DifficultLevel)))
                Button(difficult, panel.transform);
            return panel;
        }

        private static GameObject ClosePanel()
        {
            var panel = Make("ClosePanel", null, typeof(RectTransform), typeof(ClosePanel));
            var script = panel.GetComponent<ClosePanel>();
            // The listeners are bound to the component just added, so they act on this panel's own
            // script.
            Button("Exit", panel.transform, script.ExitGame);
            Button("No", panel.transform, script.HidePanel);
            return panel;
        }

        private static GameObject LeaderBoardPanel()
        {
            var board = Make("LeaderBoardPanel", null, typeof(RectTransform), typeof(LeaderBoard));
            var script = board.GetComponent<LeaderBoard>();
            var panel = Make("Panel", board.transform, typeof(RectTransform)).transform;
            Make("Loading", panel).SetActive(false);
            Make("ScoresPanel", panel, typeof(RectTransform));
            Text("BoardState", panel);
            Button("Close", panel, script.ClosePanel);
            var buttons = Make("Buttons", panel, typeof(RectTransform)).transform;
            // Each state button starts with its _off sprite.
            Button("LocalButton", buttons, script.SetLocalState).GetComponent<Image>().sprite = Art<Sprite>("Local_off");
            Button("FriendsButton", buttons, script.SetFriendsState).GetComponent<Image>().sprite = Art<Sprite>("Friends_off");
            Button("WorldButton", buttons, script.SetWorldState).GetComponent<Image>().sprite = Art<Sprite>("World_off");
            return board;
        }

        private static GameObject ScoreElement()
        {
            var element = Make("ScoreElement", null, typeof(RectTransform));
            Text("NameLabel", element.transform);
            Text("ScoreLabel", element.transform);
            return element;
        }

        /// <summary>
        /// A level: the ball on a floor that runs along -x (where "up" rolls it in the Back camera
        /// mode) through two coins and a time pickup to the finish, the HUD, banner, hint and TV,
        /// and the hazards off to the sides.
        /// </summary>
        public static void Level(string name)
        {
            Camera();
            var canvas = Canvas();
            Text("Score", canvas);
            Text("Time", canvas);
            var finish = Make("NextLevelPanel", canvas, typeof(RectTransform));
            Text("Score", finish.transform);
            Text("Time", finish.transform);
            Button("NextLevel", finish.transform);
            Button("Menu", finish.transform);
            finish.SetActive(false);

            var banner = Make("LevelBanner", canvas, typeof(RectTransform), typeof(Image), typeof(LevelPanel), typeof(Animation));
            Text("Title", banner.transform);
            // Six colours, red to violet, go into the fields c1 to c6 in that order.
            var colours = new[] { Color.red, new Color(1, 0.5f, 0), new Color(1, 1, 0), new Color(0, 1, 0), new Color(0, 0, 1), new Color(0.5f, 0, 1) };
            for (int i = 0; i < colours.Length; i++)
                Set(banner.GetComponent<LevelPanel>(), "c" + (i + 1), colours[i]);
            // The show animation plays on load; its end event hides the banner.
            var show = banner.GetComponent<Animation>();
            // A 3-second clip; the Invoke below waits clip.length, so AnimationEnd runs as the
            // show ends.
            show.clip = Art<AnimationClip>("LevelBannerShow", 3);
            show.Play();
            banner.GetComponent<LevelPanel>().Invoke("AnimationEnd", show.clip.length);

            var tutorial = Make("Tutorial", canvas, typeof(RectTransform)).AddComponent<Tutorial>();
            // The hint starts hidden; a touch on its own Button closes it.
            tutorial.tutorialPanel = Make("Hint", tutorial.transform, typeof(RectTransform), typeof(Animation), typeof(Image), typeof(Button));
            tutorial.tutorialPanel.GetComponent<Button>().onClick.AddListener(() => tutorial.ClosePanelWhenTouch(false));
            tutorial.tutorialPanel.SetActive(false);
            tutorial.openAwake = true;
            tutorial.CloseStyle = Tutorial.CloseStile.Move;
            Set(tutorial, "openClip", Art<AnimationClip>("HintOpen"));
            Set(tutorial, "closeClip", Art<AnimationClip>("HintClose"));
            Set(tutorial, "soundClip", Art<AudioClip>("Hint"));

            // Centred at x -20 with size 60 by 1 by 20, the floor spans x -50 to 10 and z -10 to
            // 10, with its top at y 0.
            var ground = Make("Ground", null, typeof(BoxCollider)).GetComponent<BoxCollider>();
            ground.transform.position = new Vector3(-20, -0.5f, 0);
            ground.size = new Vector3(60, 1, 20);
            // Along -x from the start at 0: a coin at -3, the time pickup at -4.5, a coin at -6,
            // then the finish at -12.
            Pickup("Point", new Vector3(-3, 0.5f, 0));
            Pickup("Time", new Vector3(-4.5f, 0.5f, 0));
            Pickup("Point", new Vector3(-6, 0.5f, 0));
            // The finish is 20 deep in z, the floor's full width, so any path along the floor past
            // x -12 crosses it.
            Box("Finish", new Vector3(-12, 0.5f, 0), new Vector3(1, 2, 20)).isTrigger = true;
            // A 1000 by 1000 trigger 30 below, under everything built here, to catch whatever
            // falls off.
            Box("FallArea", new Vector3(0, -30, 0), new Vector3(1000, 1, 1000)).isTrigger = true;

            // Player raises its root by 0.5, so the ball starts on the floor's top at x 0.
            Player(Vector3.zero);
            Tv(new Vector3(-8, 3, 5));
            Turret(TurretPlace);
            Mine(MinePlace);
            Wind(WindPlace);
            FallingCube(CubePlace);
            // Placed one unit below PlatformPlace, so the 1-high box is centred at 0.5 - 1 = -0.5
            // and its top sits at y 0.
            var platform = Box("Platform", PlatformPlace - new Vector3(0, 1, 0), new Vector3(4, 1, 4)).gameObject;
            platform.AddComponent<Platform>();
            platform.AddComponent<PlatformMover>();
        }

        /// <summary>The moving platform's animation: back and forth along x at Speed, Range to each side of its start.</summary>
        public class PlatformMover : MonoBehaviour
        {
            public float Speed = 2;
            public float Range = 3;
            private float offset;

            private void Update()
            {
                // Speed flips sign once offset reaches Range to either side; offset tracks the
                // distance moved, so with Speed 2 and Range 3 the platform swings 3 to each side
                // of its start, overshooting by at most one frame's step.
                if (Mathf.Abs(offset) >= Range) Speed = -Speed;
                offset += Speed * Time.deltaTime;
                // Speed is applied after the flip, so the frame that reaches the limit already
                // moves back.
                transform.position += new Vector3(Speed * Time.deltaTime, 0, 0);
            }
        }

        public static TV Tv(Vector3 place)
        {
            var tv = Make("TV");
            tv.transform.position = place;
            Make("Score", tv.transform, typeof(TextMesh));
            return tv.AddComponent<TV>();
        }

        private static BoxCollider Box(string tag, Vector3 position, Vector3 size)
        {
            // The tag doubles as the object's name.
            var box = Make(tag, null, typeof(BoxCollider)).GetComponent<BoxCollider>();
            box.tag = tag;
            box.size = size;
            box.transform.position = position;
            return box;
        }

        private static void Pickup(string tag, Vector3 position)
        {
            var pickup = Make(tag, null, typeof(SphereCollider));
            pickup.tag = tag;
            pickup.GetComponent<SphereCollider>().isTrigger = true;
            pickup.transform.position = position;
            Make("Mesh", pickup.transform, typeof(Renderer));
        }

        /// <summary>The ball, standing on the floor at its parent's origin, with its jelly bodies and render object beside it.</summary>
        public static Ball Player(Vector3 place)
        {
            var root = Make("PlayerRoot").transform;
            root.position = place + new Vector3(0, 0.5f, 0);
            var player = Make("Player", root, typeof(Rigidbody), typeof(SphereCollider), typeof(PointManager), typeof(BallSound));
            player.tag = "Player";
            // Layer 10 for the ball; the turret and its gun use layer 2, Unity's Ignore Raycast
            // layer.
            player.layer = 10;
            foreach (var clip in new[] { "landClip", "respawnClip", "pointClip", "timeClip" })
                Set(player.GetComponent<BallSound>(), clip, Art<AudioClip>(clip));
            var ball = player.AddComponent<Ball>();
            // The jelly bodies and the Render object are siblings of Player under this root, not
            // its children.
            ball.JelleMainBody = Make("JelleMainBody", root).transform;
            ball.JelleAtachedBody = Make("JelleAtachedBody", root).transform;
            ball.RenderBallObject = Make("Render", root).transform;
            Make("Mesh", ball.RenderBallObject, typeof(Renderer));
            return ball;
        }

        public static Turrel Turret(Vector3 place)
        {
            var turret = Make("Turret", null, typeof(SphereCollider));
            turret.layer = 2;
            turret.transform.position = place;
            turret.GetComponent<SphereCollider>().isTrigger = true;
            // Radius 8 around TurretPlace stays well clear of the floor, whose nearest edge at x
            // 10 is 20 away.
            turret.GetComponent<SphereCollider>().radius = 8;
            var tower = Make("Turel tower", turret.transform);
            var gun = Make("Gun", tower.transform, typeof(LineRenderer), typeof(CapsuleCollider), typeof(AudioSource));
            gun.tag = "Gun";
            gun.layer = 2;
            var beam = gun.GetComponent<CapsuleCollider>();
            beam.isTrigger = true;
            // Direction 2 lays the capsule along the gun's local z axis.
            beam.direction = 2;
            beam.radius = 0.2f;
            return turret.AddComponent<Turrel>();
        }

        public static Mine Mine(Vector3 place)
        {
            var mine = Make("Mine", null, typeof(SphereCollider), typeof(BoxCollider), typeof(AudioSource));
            mine.transform.position = place;
            mine.GetComponent<SphereCollider>().isTrigger = true;
            mine.GetComponent<SphereCollider>().radius = 1.5f;
            mine.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.2f, 0.5f);
            Make("Body", mine.transform, typeof(Renderer)).GetComponent<Renderer>().materials = new[] { new Material(), new Material() };
            Make("Effect", mine.transform);
            return mine.AddComponent<Mine>();
        }

        public static Wind Wind(Vector3 place)
        {
            var wind = Make("Wind", null, typeof(ParticleSystem), typeof(BoxCollider), typeof(AudioSource));
            wind.transform.position = place;
            wind.GetComponent<BoxCollider>().isTrigger = true;
            wind.GetComponent<BoxCollider>().size = new Vector3(4, 4, 4);
            wind.GetComponent<ParticleSystem>().duration = 2;
            wind.GetComponent<AudioSource>().clip = Art<AudioClip>("Wind", 3);
            return wind.AddComponent<Wind>();
        }

        public static FallingCube FallingCube(Vector3 place)
        {
            var cube = Make("FallingCube", null, typeof(BoxCollider), typeof(Renderer));
            // Like the platform, one unit below its place.
            cube.transform.position = place - new Vector3(0, 1, 0);
            cube.GetComponent<BoxCollider>().isTrigger = true;
            cube.GetComponent<BoxCollider>().size = new Vector3(2, 1.2f, 2);
            Make("Edge", cube.transform, typeof(Renderer));
            return cube.AddComponent<FallingCube>();
        }
    }
}
