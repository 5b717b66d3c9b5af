/*
 * Registers the "play" scene, its text view of the board and every prefab factory with Host, then
 * builds the scene when Host asks for it. Create calls BuildLevel for the camera and the Level,
 * fills Level's fields with UI objects, and adds the tutorials last. The prefab paths BuildLevel
 * and the UI code load are the ones Register gives Host, so Register has to run before the scene
 * is built. BoardView reads Level.instance and its cells to print the board, the plates and the
 * goals as text.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Match3;

/// <summary>
/// The "play" scene: the board's camera, the Level with its cells, pieces, lockers and plates,
/// the goals, the super-bonus meter, the bonus buttons, the start and result windows and the
/// tutorials; the prefabs these use; and the board that `show` prints.
/// </summary>
public static class PlayScene
{
    /// <summary>levelObjects by id (each prefab's id is its index); 12 and 13 are gift boxes of two and three layers.</summary>
    static readonly string[] objectNames = { "RandomGem", "Gem1", "Gem2", "Gem3", "Gem4", "Gem5", "Gem6", "Bomb", "Dynamite", "Food", "GiftBox", "Fan", "GiftBox2", "GiftBox3", "SuperBonus" };

    /// <summary>
    /// Each prefab is registered as a lambda, so its objects are built only when its path is
    /// loaded, not during registration.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene("play", Create);
        Game.views["play"] = BoardView;
        Host.RegisterPrefab("Level/Cell", () => Cell("Cell"));
        Host.RegisterPrefab("Level/Cell2", () => Cell("Cell2"));
        Host.RegisterPrefab("Level/Border", () => Build.Object("Border", null, typeof(SpriteRenderer)));
        Host.RegisterPrefab("Level/SpawnerMarker", () => Build.Object("SpawnerMarker", null, typeof(SpriteRenderer)));
        Host.RegisterPrefab("Level/PortalMarker", () => Build.Object("PortalMarker", null, typeof(SpriteRenderer)));
        Host.RegisterPrefab("Level/Plates1", () => Build.Object("Plates1", null, typeof(SpriteRenderer), typeof(LevelPlate)));
        Host.RegisterPrefab("Level/Plates2", () => Build.Object("Plates2", null, typeof(SpriteRenderer), typeof(LevelPlate)));
        Host.RegisterPrefab("Level/Box", () => Build.Object("Box", null, typeof(SpriteRenderer), typeof(CellLocker)));
        Host.RegisterPrefab("Level/Ice", () => Build.Object("Ice", null, typeof(SpriteRenderer), typeof(CellLocker)));
        Host.RegisterPrefab("Level/Chain", () => Build.Object("Chain", null, typeof(SpriteRenderer), typeof(LevelObjectLocker)));
        for (int i = 0; i < objectNames.Length; i++)
        {
            // A copy is needed because every lambda would otherwise capture the same loop variable
            // and see objectNames.Length once the loop ends.
            int id = i;
            Host.RegisterPrefab("LevelObjects/" + objectNames[id], () => LevelObjectPrefab(id));
        }
        Host.RegisterPrefab("LevelObjects/Helpers/FanText", () => Build.UI("FanText", null, typeof(Text), typeof(CanvasGroup)));
        Host.RegisterPrefab("Effects/AddSuperBonusFlyEffect", () => Fly("AddSuperBonusFlyEffect"));
        Host.RegisterPrefab("Effects/SuperBonusFlyEffect", () => Fly("SuperBonusFlyEffect"));
        Host.RegisterPrefab("Effects/TargetFlyEffect", () => Fly("TargetFlyEffect"));
        Host.RegisterPrefab("UI/LevelTargetItem", TargetItem);
        Host.RegisterPrefab("UI/BuyBonusDialog", BuyBonusDialog);
        Host.RegisterPrefab("UI/TutorialCharacter", TutorialCharacter);
    }

    /// <summary>
    /// The board's camera, the fans' controller and the Level with every prefab table, the food
    /// dish under it; for the play scene (editorMode false) and the editor.
    /// </summary>
    public static Level BuildLevel(bool editorMode)
    {
        // Orthographic and unrotated over the 12 x 9 board: 24 units high, 13.5 wide on the portrait screen.
        var camera = Build.Object("Main Camera", null, new Vector3(5.5f, 4f, -10f), typeof(Camera)).GetComponent<Camera>();
        // The MainCamera tag lets Camera.main find this camera.
        camera.gameObject.tag = "MainCamera";
        // At x 5.5 and y 4 the view is centred on columns 0 to 11 and rows 0 to 8; the
        // orthographic size is half the view's height.
        camera.orthographicSize = 12f;
        // Before the level, so that it wakes first: fans placed on the board use it.
        var fans = Build.Object("Fans", null).AddComponent<FansController>();
        // Fan text gets its own canvas on the board camera, so it scales with the board.
        fans.canvas = CameraCanvas("FansCanvas", camera).GetComponent<Canvas>();

        var level = Build.Object("Level", null, typeof(AudioSource)).AddComponent<Level>();
        level.isEditorMode = editorMode;
        level.levelCamera = camera;
        level.cellPrefab = Resources.Load<GameObject>("Level/Cell");
        level.cell2Prefab = Resources.Load<GameObject>("Level/Cell2");
        level.borderPrefab = Resources.Load<GameObject>("Level/Border");
        level.spawnerMarker = Resources.Load<GameObject>("Level/SpawnerMarker");
        level.portalMarker = Resources.Load<GameObject>("Level/PortalMarker");
        // The array follows objectNames, so levelObjects[id] is the prefab whose piece id is id.
        // For example, index 8 is Dynamite.
        level.levelObjects = objectNames.Select(n => Resources.Load<LevelObject>("LevelObjects/" + n)).ToArray();
        level.cellPlatesPrefabs = new[] { Resources.Load<GameObject>("Level/Plates1"), Resources.Load<GameObject>("Level/Plates2") };
        level.cellLockers = new[] { Resources.Load<GameObject>("Level/Box") };
        level.secondCellLockers = new[] { Resources.Load<GameObject>("Level/Ice") };
        level.levelObjectsLockers = new[] { Resources.Load<GameObject>("Level/Chain") };
        level.audioSource = level.GetComponent<AudioSource>();
        level.levelAudios.change = Resources.Load<AudioClip>("Sounds/Change");
        level.levelAudios.bounce = Resources.Load<AudioClip>("Sounds/Bounce");
        level.levelAudios.enableFans = Resources.Load<AudioClip>("Sounds/EnableFans");
        // As a child of the Level, the dish moves and is destroyed with it.
        Build.Object("FoodDish", level.transform, typeof(SpriteRenderer), typeof(LevelTargetFoodDishController));
        return level;
    }

    static void Create()
    {
        Level level = BuildLevel(false);
        // Matches the Bomb cell tutorial that Tutorials adds.
        level.bombTutorial = TutorialID.Bomb;
        Transform ui = CameraCanvas("UI", level.levelCamera);
        level.levelNameText = Build.Text("Level", ui);
        level.stepsOrSecondsText = Build.Text("Left", ui);
        // The four goals sit at x -300, -100, 100 and 300 in the top bar. Only the gems goal gets
        // an icon for its gem.
        LevelTargetGems gems = Target<LevelTargetGems>("GemsTarget", ui, -300f);
        gems.gemImgage = Build.Image("Icon", gems.transform);
        LevelTargetPlates plates = Target<LevelTargetPlates>("PlatesTarget", ui, -100f);
        level.levelTargets = new LevelTarget[] { gems, plates, Target<LevelTargetGifts>("GiftsTarget", ui, 100f), Target<LevelTargetFood>("FoodTarget", ui, 300f) };

        level.superBonusProgress = Build.UI("SuperBonus", ui);
        Place(level.superBonusProgress, 0f, -650f);
        Build.Slider("Meter", level.superBonusProgress.transform);
        // The hammer is the only bonus on the board's UI. The other three are in the start window.
        Place(BonusButton(LevelBonusType.Hammer, ui).gameObject, 400f, -800f);

        // Both windows start hidden.
        level.startWindow = Build.Hidden(Build.UI("StartWindow", ui, typeof(Image)));
        Build.Text("Title", level.startWindow.transform, "Take bonuses along");
        BonusButton(LevelBonusType.Bombs, level.startWindow.transform);
        BonusButton(LevelBonusType.SuperBonus, level.startWindow.transform);
        BonusButton(LevelBonusType.SuperBonusAndDynamytes, level.startWindow.transform);
        level.startButton = Build.Button("StartButton", level.startWindow.transform, "Play");

        level.resultWindow = Build.Hidden(Build.UI("ResultWindow", ui, typeof(Image)));
        level.winTitle = Build.Text("Win", level.resultWindow.transform, "Level complete!").gameObject;
        level.loseTitle = Build.Text("Lose", level.resultWindow.transform, "Level failed").gameObject;
        level.resultTargetsParent = Build.UI("Targets", level.resultWindow.transform).transform;
        level.resultButton = Build.Button("ContinueButton", level.resultWindow.transform, "Continue");

        // Runs last because the plates tutorial points at the plates goal made above.
        Tutorials(ui, plates.transform);
    }

    /// <summary>
    /// The tutorials: a swap on the first level, the plates goal explained on the second, and a
    /// bomb to tap pointed at when the first one is made.
    /// </summary>
    static void Tutorials(Transform ui, Transform platesTarget)
    {
        var tutorial = Build.Object("Tutorial", null).AddComponent<LevelTutorialController>();
        // Loads the factory that Register gave Host for "UI/TutorialCharacter".
        Build.Set(tutorial, "tutorialCharacterPrefab", Resources.Load<Transform>("UI/TutorialCharacter"));
        Build.Set(tutorial, "uiCanvas", ui.GetComponent<Canvas>());
        Build.Set(tutorial, "fade", Build.Image("Fade", ui).gameObject);
        Image arrow = Build.Image("Arrow", ui);
        arrow.sprite = Resources.Load<Sprite>("UI/TutorialArrow");
        Build.Set(tutorial, "arrow", arrow.gameObject);
        // Two vertically adjacent cells in column 6. The arrow points at the first, and both stay
        // active and unfaded.
        Vector2[] swap = { new Vector2(6f, 3f), new Vector2(6f, 4f) };
        tutorial.cellTutorials.Add(new TutorialTargetCell
        {
            id = TutorialID.Swap, levelTarget = 0, target = TutorialTarget.Swap, arrowAlignment = TutorialArrowAlignment.Bottom,
            message = "Swap these two pieces to line up three of a kind.", arrowTargetCell = swap[0], activeCells = swap, dontFadeCells = swap
        });
        // No cells are listed because the bomb's cell is known only once it is made.
        tutorial.cellTutorials.Add(new TutorialTargetCell
        {
            id = TutorialID.Bomb, target = TutorialTarget.DoubleTouch, arrowAlignment = TutorialArrowAlignment.Top,
            message = "Four in a line make a bomb. Tap it to blow up the pieces around it.", activeCells = new Vector2[0], dontFadeCells = new Vector2[0]
        });
        tutorial.uiTutorials.Add(new TutorialTargetLevelUI
        {
            id = TutorialID.Plate, levelTarget = 1, target = TutorialTarget.CloseMessage, arrowAlignment = TutorialArrowAlignment.Bottom,
            message = "Match pieces on the plates to break them all. Tap to go on.", arrowTargetTransform = platesTarget,
            dontFadeMaskTranforms = new[] { Build.Hidden(Build.UI("Highlight", platesTarget)).transform }
        });
    }

    /// <summary>
    /// A "Screen Space - Camera" canvas: it covers the camera's view, its 1920 pixels over the
    /// view's height, so that the UI lies near the board in world space.
    /// </summary>
    static Transform CameraCanvas(string name, Camera camera)
    {
        Transform canvas = Build.Canvas(name);
        canvas.position = new Vector3(camera.transform.position.x, camera.transform.position.y, 0f);
        // Units per screen pixel. With size 12 and a 1920-pixel screen, scale is 24 / 1920 =
        // 0.0125, so the 1920 pixels span the view's 24 units.
        float scale = 2f * camera.orthographicSize / Screen.height;
        canvas.localScale = new Vector3(scale, scale, 1f);
        return canvas;
    }

    static void Place(GameObject go, float x, float y)
    {
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
    }

    /// <summary>A goal in the top bar, inactive until the level turns it on, with its counter and fly effect.</summary>
    static T Target<T>(string name, Transform parent, float x) where T : LevelTarget
    {
        // Hidden until the level turns the goal on; y 800 is the top bar.
        GameObject go = Build.Hidden(Build.UI(name, parent, typeof(Animator)));
        Place(go, x, 800f);
        go.GetComponent<Animator>().AddClip("LevelTargetCounterText", 0.3f);
        T target = go.AddComponent<T>();
        // The item prefab is the "UI/LevelTargetItem" factory, a goal's line in the result window.
        target.targetScreenItemPrefab = Resources.Load<GameObject>("UI/LevelTargetItem");
        // Each goal class declares its own counter and effect.
        Build.Set(target, "counterText", Build.Text("Counter", go.transform));
        Build.Set(target, "counterEffect", Resources.Load<GameObject>("Effects/TargetFlyEffect"));
        return target;
    }

    /// <summary>A bonus: its lock, and its button with the count, the used mark or a plus to buy more.</summary>
    static LevelBonusButton BonusButton(LevelBonusType type, Transform parent)
    {
        // Names are prefixed with the enum value's name, so the hammer builds "HammerBonus",
        // "HammerLocked" and "HammerButton".
        var bonus = Build.UI(type + "Bonus", parent).AddComponent<LevelBonusButton>();
        bonus.bonusID = type;
        bonus.bonusLocked = Build.Text(type + "Locked", bonus.transform, "locked").gameObject;
        bonus.bonusButton = Build.Button(type + "Button", bonus.transform).gameObject;
        bonus.countParent = Build.UI("CountBadge", bonus.bonusButton.transform);
        bonus.countText = Build.Text("Count", bonus.countParent.transform);
        bonus.bonusUsed = Build.Image("Used", bonus.bonusButton.transform);
        bonus.bonusUsed.sprite = Resources.Load<Sprite>("UI/BonusUsed");
        bonus.addButton = Build.Text("Add", bonus.bonusButton.transform, "+").gameObject;
        return bonus;
    }

    static GameObject Cell(string name)
    {
        // Cell and Cell2 share this builder and differ only in name.
        GameObject cell = Build.Object(name, null, typeof(SpriteRenderer), typeof(LevelCell));
        // Shown over the tutorial's fade on the cells a tutorial leaves lit.
        Build.Hidden(Build.Object("FadeMask", cell.transform, typeof(SpriteRenderer))).tag = "FadeMask";
        return cell;
    }

    static GameObject LevelObjectPrefab(int id)
    {
        switch (id)
        {
            case 0:
                // Id 0 is never spawned. It is only a placeholder a level can use for a random
                // gem.
                return Piece<LevelObject>(id, -1, p => p.isSpawnable = false);
            case 7:
                return Piece<Bomb>(id, -1);
            case 8:
                // Dynamite is a Bomb with power 2.3. BoardView tells the two apart by
                // level.dynamiteId.
                return Piece<Bomb>(id, -1, p => p.power = 2.3f);
            case 9:
                return Piece<FoodLevelObject>(id, -1);
            case 10:
            case 12:
            case 13:
                // Each hit lowers a gift box by one layer: 13 becomes 12, 12 becomes 10, and 10
                // has replaceTo -1. Gift boxes neither fall nor can be dragged.
                return Piece<GiftBoxLevelObject>(id, -1, p => { p.fallable = p.draggable = false; p.replaceTo = id == 10 ? -1 : id == 12 ? 10 : 12; });
            case 11:
                return Piece<FanLevelObject>(id, -1, p =>
                {
                    p.fallable = p.draggable = false;
                    p.fanSprite = Build.Object("Blades", p.transform, typeof(SpriteRenderer)).transform;
                    p.fanAirSprite = Build.Object("Air", p.transform, typeof(SpriteRenderer)).transform;
                });
            case 14:
                return Piece<SuperBonus>(id, -1);
            default:
                // Only ids 1 to 6 reach here, the gems. Their matchId equals their id, which
                // Symbol prints as the digit.
                return Piece<Gem>(id, id);
        }
    }

    /// <summary>
    /// A piece with its sprite and the clips the game plays: "destroy" ends in the Destroy event
    /// that removes it, a reshuffle's appearance in Appeared.
    /// </summary>
    static GameObject Piece<T>(int id, int matchId, Action<T> set = null) where T : LevelObject
    {
        // The root holds the Animator and the piece. The sprite is on a child, so clips can move
        // or scale it apart from the root.
        GameObject go = Build.Object(objectNames[id], null, typeof(Animator));
        Build.Object("sprite", go.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("LevelObjects/" + objectNames[id]);
        Animator animator = go.GetComponent<Animator>();
        animator.AddClip("idle", 1f);
        // The event fires at 0.2 s, the clip's end, so the piece is removed only after the clip
        // has played.
        animator.AddClip("destroy", 0.2f, Event(0.2f, "Destroy"));
        animator.AddClip("appear_spawn", 0.2f);
        animator.AddClip("appear_instantiate", 0.2f);
        animator.AddClip("appear_resort_left", 0.3f, Event(0.3f, "Appeared"));
        animator.AddClip("appear_resort_right", 0.3f, Event(0.3f, "Appeared"));
        animator.AddClip("hidden", 0.1f);
        animator.AddClip("go_to_portal", 0.25f);
        // The clips are added before the component, so the piece's Animator already has them.
        T piece = go.AddComponent<T>();
        piece.id = id;
        piece.matchId = matchId;
        if (set != null)
        {
            set(piece);
        }
        return go;
    }

    static AnimationEvent Event(float time, string name)
    {
        // Every event calls OnAnimationEvent, and its string parameter tells which one it is, such
        // as "Destroy" or "Appeared".
        return new AnimationEvent { time = time, functionName = "OnAnimationEvent", stringParameter = name };
    }

    static GameObject Fly(string name)
    {
        // The FlyEffect sits on the root with its sprite as a child.
        GameObject go = Build.Object(name, null, typeof(FlyEffect));
        Build.Object("sprite", go.transform, typeof(SpriteRenderer));
        return go;
    }

    /// <summary>A goal's line in the result window.</summary>
    static GameObject TargetItem()
    {
        var item = Build.UI<LevelTargetItem>("TargetItem", null);
        item.levelTargetIcon = Build.Image("Icon", item.transform);
        item.levelTargetName = Build.Text("Name", item.transform);
        item.totalCounter = Build.Text("Counter", item.transform);
        return item.gameObject;
    }

    /// <summary>Two of a bonus for crystals: the chosen bonus's description, its cost, buy and close.</summary>
    static GameObject BuyBonusDialog()
    {
        // Has its own Canvas, as it is built with no parent.
        GameObject root = Build.UI("BuyBonusDialog", null, typeof(Canvas), typeof(Image));
        var dialog = root.AddComponent<BuyBonusWindow>();
        Build.Text("Title", root.transform, "Two bonuses for crystals");
        string[] about = { "Two bombs on the board at the start", "A super bonus on the board at the start", "A super bonus and two dynamites at the start", "A hammer: tap a cell to break what is on it" };
        for (int i = 0; i < about.Length; i++)
        {
            // The description at index i goes with LevelBonusType value i, so the order of about
            // must follow the enum's order.
            dialog.items.Add(new BuyBonusWindow.BonusItem { type = (LevelBonusType)i, view = Build.Text((LevelBonusType)i + "Info", root.transform, about[i]).gameObject });
        }
        dialog.costText = Build.Text("Cost", root.transform);
        dialog.buyButton = Build.Button("BuyButton", root.transform, "Buy");
        dialog.closeButton = Build.Button("CloseButton", root.transform);
        return root;
    }

    static GameObject TutorialCharacter()
    {
        GameObject root = Build.UI("TutorialCharacter", null, typeof(Animator));
        // The character's Animator has only an idle clip; it shows its message through
        // messageText.
        root.GetComponent<Animator>().AddClip("Idle", 1f);
        root.AddComponent<TutorialCharacter>().messageText = Build.Text("Message", root.transform);
        return root;
    }

    /// <summary>
    /// The board, a character per cell (row 0 at the bottom), the plates when the level has any,
    /// the moves or seconds left and each goal's count.
    /// </summary>
    static string BoardView()
    {
        Level level = Level.instance;
        // Returns an empty string when there is no level or it has no data yet.
        if (!level || level.levelData == null)
        {
            return "";
        }
        var sb = new StringBuilder();
        // Shows the number as the UI text shows it.
        string left = level.stepsOrSecondsText ? level.stepsOrSecondsText.text : "";
        sb.Append("Level " + Level.levelName + ": " + left + (level.levelData.isByTime ? " seconds" : " moves") + " left");
        // Adds the result only after the level has ended, for example "Level 3: 12 moves left,
        // won".
        sb.Append(level.levelCompleted ? (Level.stats.is_win ? ", won\n" : ", lost\n") : "\n");
        sb.Append("Targets: " + string.Join(", ", level._currentLevelTargets.Select(TargetName)) + "\n");
        Grid(sb, c => Symbol(level, c));
        sb.Append("1-6 gem, B bomb, D dynamite, S super bonus, F food, G gift box, W fan, # box, . empty, blank: no cell; ~ before a piece: under ice, & before it: in a chain\n");
        // Cell data entries can be null, so they are checked before countPlates is read.
        if (level.levelData.cells.Any(d => d != null && d.countPlates > 0))
        {
            sb.Append("Plates:\n");
            // Two characters per cell, to match Grid: " 2" for two plates, " ." for none.
            Grid(sb, c => c.countPlates > 0 ? " " + c.countPlates : " .");
        }
        return sb.ToString();
    }

    static string TargetName(LevelTarget t)
    {
        // Any goal that is not gems, plates or gifts is printed as "food".
        string name = t is LevelTargetGems ? "gem " + ((LevelTargetGems)t).data.levelObjectId : t is LevelTargetPlates ? "plates" : t is LevelTargetGifts ? "gifts" : "food";
        return name + " " + t.GetFinalCounter();
    }

    /// <summary>Each cell takes three characters: a space, then the two that symbol gives.</summary>
    static void Grid(StringBuilder sb, Func<LevelCell, string> symbol)
    {
        // Prints from the top row down, so row 0 comes last, at the bottom.
        for (int y = Level.height - 1; y >= 0; y--)
        {
            // Each row starts with its number right-aligned in two characters, such as " 8".
            var row = new StringBuilder(y.ToString().PadLeft(2));
            for (int x = 0; x < Level.width; x++)
            {
                LevelCell c = Level.instance.cells[x, y];
                // A missing cell prints two blanks, so the columns stay aligned.
                row.Append(' ').Append(c ? symbol(c) : "  ");
            }
            // Trailing blanks from missing cells at the row's end are trimmed.
            sb.Append(row.ToString().TrimEnd()).Append('\n');
        }
        // Each column number is right-aligned in three characters after a two-space indent, so it
        // falls under its cell's second character. For a width of 3 this gives "    0  1  2".
        sb.Append("  ").Append(string.Concat(Enumerable.Range(0, Level.width).Select(x => x.ToString().PadLeft(3)))).Append('\n');
    }

    /// <summary>The piece, marked before by ice or a chain that holds it; a box hides its piece.</summary>
    static string Symbol(Level level, LevelCell c)
    {
        LevelObject o = c.levelObject;
        // Ice takes precedence over a chain; '&' is printed only when the cell has no ice.
        char mark = c.secondLocker ? '~' : o && o.locker ? '&' : ' ';
        if (c.firstLocker)
        {
            // A box prints "#" whatever piece is under it.
            return mark + "#";
        }
        if (!o)
        {
            return mark + ".";
        }
        if (o.matchId > 0)
        {
            // ToString is needed here because char plus int would add the numbers. With it, a gem
            // 3 under ice prints "~3".
            return mark.ToString() + o.matchId;
        }
        // Bombs whose id equals level.dynamiteId print "D"; any piece type not listed prints "?".
        return mark + (o is SuperBonus ? "S" : o is Bomb ? (o.id == level.dynamiteId ? "D" : "B") : o is FoodLevelObject ? "F" : o is GiftBoxLevelObject ? "G" : o is FanLevelObject ? "W" : "?");
    }
}
