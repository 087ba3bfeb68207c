// The hangar scene (build index 0), laid out as the engine's scene file would lay it out: the real
// classes on their objects, inspector fields set and UI events wired to the game's methods.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static Host.Build;
using Tools = UnityEditor.Events.UnityEventTools;

namespace Host
{
    /// <summary>
    /// Build builds the hangar scene in one pass. Objects made early, such as the camera, the
    /// ground's garage and the timeline's menu, are wired into the menus and HUD that follow.
    /// </summary>
    public static class HangarScene
    {
        /// <summary>
        /// The ten entries are paired by index with the tutorial quest's stages and stageComplete
        /// arrays, which also have ten entries.
        /// </summary>
        static readonly string[] stageText =
        {
            "Press Tab to open the menus", "Pick the helm in the parts menu", "Turn the helm with the wheel or F",
            "Place a control station", "Shift the build with the shift keys", "Add balloons until lift exceeds mass",
            "Add ballast", "Add a propeller", "Add a rudder", "Add engines until pressure covers the draw"
        };

        /// <summary>
        /// Shorthand for Engine.BuildAsset, used for every prefab in this scene.
        /// </summary>
        static GameObject Asset(Func<GameObject> make) { return Engine.BuildAsset(make); }

        public static void Build()
        {
            // prefab assets
            var ghost = Asset(() => { var g = new GameObject("ghostCube", typeof(ghostcube), typeof(Rigidbody)); g.GetComponent<Rigidbody>().isKinematic = true; return g; });
            var ghostM = Asset(() => { var g = new GameObject("ghostCubeM", typeof(ghostcubeM), typeof(Rigidbody)); g.GetComponent<Rigidbody>().isKinematic = true; return g; });
            // The placement sound prefab is an AudioSource only. It is handed to
            // focus.placementSound.
            var sound = Asset(() => { var g = new GameObject("placementSound", typeof(AudioSource)); return g; });
            // This frame prefab (10 by 30, an Image and rollback) becomes menu.frame for the undo
            // timeline.
            var frame = Asset(() => { var g = Ui("frame", null, 0, 0, 10, 30); g.AddComponent<Image>(); g.AddComponent<rollback>(); return g; });
            var selection = Asset(() =>
            {
                // The selection button prefab wires its click to its own
                // cubeSelectorButton.sendIndex. The depot receives it as selectionButton.
                var b = Button("selectionButton", null, "");
                var s = b.gameObject.AddComponent<cubeSelectorButton>();
                Tools.AddPersistentListener(b.onClick, s.sendIndex);
                return b.gameObject;
            });

            // world
            var player = Go("Player", null, new Vector3(24, 4, 10), typeof(playercontroller));
            var cam = Go("Main Camera", player.transform, typeof(Camera), typeof(focus), typeof(camera));
            cam.tag = "MainCamera";
            // The wand sits 0.4 right, 0.3 down and 0.8 forward of the camera.
            var wand = Go("wand", cam.transform, new Vector3(0.4f, -0.3f, 0.8f), typeof(currentCube));
            var ground = Go("Ground", null, typeof(garage), typeof(BoxCollider));
            var box = ground.GetComponent<BoxCollider>();
            // The box is 80 wide, centred on (24, -1, 24). It spans x and z from -16 to 64, with
            // its top at y -0.5.
            box.center = new Vector3(24, -1, 24); box.size = new Vector3(80, 1, 80);
            var com = Go("COM", null);
            // The three markers sit 24 units along each axis. The garage gets them as XCOM, YCOM
            // and ZCOM.
            var xcom = Go("XCOM", com.transform, new Vector3(24, 0, 0));
            var ycom = Go("YCOM", com.transform, new Vector3(0, 24, 0));
            var zcom = Go("ZCOM", com.transform, new Vector3(0, 0, 24));
            var bpf = Go("Parts", null, typeof(buildPrefabs));
            bpf.GetComponent<buildPrefabs>().prefabs = Catalog.Parts();
            UiAudio();
            Go("EventSystem", null, typeof(EventSystem));

            var canvas = Ui("Canvas", null, 0, 0, 1280, 720);
            canvas.AddComponent<Canvas>();

            // HUD
            var hud = Ui("HUD", canvas.transform);
            // The HUD part counter starts at "0/700". The garage receives it as partCountHUDText.
            var partCountHUD = Label("PartCount", hud.transform, "0/700");
            Crosshair(hud.transform);
            var tipGo = Ui("Tooltip", hud.transform);
            // focus.targetInfo points at this same tooltip object. Its four e/el label pairs are
            // filled in by UI_HangarManager.
            var tips = tipGo.AddComponent<UI_HangarManager>();
            tips.a = tipGo.AddComponent<Animator>();
            tips.speed = 4;
            tips.partName = Label("PartName", tipGo.transform);
            tips.e0 = Label("e0", tipGo.transform); tips.e0l = Label("e0l", tipGo.transform);
            tips.e1 = Label("e1", tipGo.transform); tips.e1l = Label("e1l", tipGo.transform);
            tips.e2 = Label("e2", tipGo.transform); tips.e2l = Label("e2l", tipGo.transform);
            tips.e3 = Label("e3", tipGo.transform); tips.e3l = Label("e3l", tipGo.transform);
            var questGo = Ui("Quest", hud.transform);
            // This QuestMenu is the one the tutorial quest is built with below.
            var questMenu = questGo.AddComponent<QuestMenu>();
            questMenu.objectiveText = Label("Objective", questGo.transform);
            var warnings = Ui("Warnings", hud.transform);
            var warningList = new List<GameObject>();
            // The five warning texts are created in this order and start hidden. The garage
            // receives them as one array, so their order is the array's index order.
            foreach (var w in new[] { "Not enough lift", "Too much lift", "Too much firepower", "Over 700 parts", "Over 30000 mass" })
            {
                var wg = Label(w, warnings.transform, w).gameObject;
                wg.SetActive(false);
                warningList.Add(wg);
            }
            var verification = Ui("Verification", hud.transform);
            // The progress rect starts 20 wide and 0 tall. The whole verification panel starts
            // hidden. The garage receives both.
            var verifProg = (RectTransform)Ui("Progress", verification.transform, 0, 0, 20, 0).transform;
            verification.SetActive(false);

            // menus
            var menus = Ui("Menus", canvas.transform);
            // The parts panel sits at x -400. Its left and right extents (-640 and -240) are
            // siblings under Menus, not children of the panel.
            var partsPanel = Ui("PartsMenu", menus.transform, -400);
            var partsMenu = partsPanel.AddComponent<partMenuManager>();
            partsMenu.leftExtent = Ui("left", menus.transform, -640);
            partsMenu.rightExtent = Ui("right", menus.transform, -240);
            var depotGo = Ui("Depot", partsPanel.transform);
            var depot = depotGo.AddComponent<cubeDepot>();
            // The depot starts with the "all" category filter and uses the camera object as its
            // main script.
            depot.mainScript = cam; depot.selectionButton = selection; depot.buttonScale = 1; depot.filter = BuildPart.PartCategories.all;
            depot.scrollPort = Ui("Port", depotGo.transform, 0, 0, 385, 400);
            depot.scrollMenu = Ui("Buttons", depot.scrollPort.transform);
            var filters = Ui("Filters", depotGo.transform);
            // There is one filter button per PartCategories value. Each passes its own int value
            // to changeFilter, so a new enum value gets a button automatically.
            foreach (BuildPart.PartCategories c in Enum.GetValues(typeof(BuildPart.PartCategories)))
                Tools.AddIntPersistentListener(Button(c.ToString(), filters.transform, c.ToString()).onClick, depot.changeFilter, (int)c);
            var cards = Ui("Cards", partsPanel.transform);
            int cardCount = 6;
            // positions holds one more entry than the cards, 7 for 6 cards.
            depot.positions = new Vector2[cardCount + 1];
            var statDisps = new Text[cardCount];
            var statNames = new Text[cardCount];
            depot.cubeStatDisps = new GameObject[cardCount];
            for (int i = 0; i < cardCount; i++)
            {
                // The cards stack 50 units apart downward, so card 5 sits at y -250.
                var card = Ui("Card" + i, cards.transform, 0, -50 * i, 160, 40);
                var cc = card.AddComponent<custCube>();
                cc.depot = depotGo; cc.itemNumber = i;
                // statDisps and statNames are parallel to cubeStatDisps by card index. focus
                // receives the two label arrays.
                statDisps[i] = Label("Value", card.transform);
                statNames[i] = Label("Name", card.transform);
                depot.cubeStatDisps[i] = card;
            }
            var cubeName = Label("PartName", partsPanel.transform);
            var statsContent = (RectTransform)Ui("Stats", partsPanel.transform).transform;

            // The clerical panel mirrors the parts panel: x 400, with extents 240 and 640.
            var clerical = Ui("Clerical", menus.transform, 400);
            var clericalMenu = clerical.AddComponent<optionsMenuManager>();
            clericalMenu.leftExtent = Ui("left", menus.transform, 240);
            clericalMenu.rightExtent = Ui("right", menus.transform, 640);
            var g = ground.GetComponent<garage>();
            var saveField = Input("SaveName", clerical.transform);
            // The void listener drops the edited string. nameSave runs with no argument on end
            // edit.
            Tools.AddVoidPersistentListener(saveField.onEndEdit, g.nameSave);
            Button("Save", clerical.transform, "Save", g.hardSave).gameObject.AddComponent<ScaleOnMouseover>();
            var loadGo = Ui("Load", clerical.transform);
            var dropdown = loadGo.AddComponent<Dropdown>();
            var loadLabel = Label("Label", loadGo.transform);
            // One label is both the dropdown's caption and loadByName.label.
            dropdown.captionText = loadLabel;
            var loader = loadGo.AddComponent<loadByName>();
            loader.label = loadLabel.gameObject;
            // The only default file offered is Catalog.DefaultShip().
            loader.defaultFiles = new[] { Catalog.DefaultShip() };
            // The selected index is ignored; every change just calls updateLabel.
            Tools.AddPersistentListener(dropdown.onValueChanged, (int v) => loader.updateLabel());
            Button("LoadButton", clerical.transform, "Load", () => g.hardLoad(true)).gameObject.AddComponent<ScaleOnMouseover>();
            // Deletion takes two clicks. The Delete button only shows this hidden confirm button,
            // and the confirm button runs deleteBot.
            var confirm = Button("ConfirmDelete", clerical.transform, "Confirm delete", g.deleteBot).gameObject;
            confirm.SetActive(false);
            Tools.AddBoolPersistentListener(Button("Delete", clerical.transform, "Delete").onClick, confirm.SetActive, true);
            Button("Clear", clerical.transform, "Clear", g.dismantle);
            Button("RotateBuild", clerical.transform, "Rotate", g.rotateBot);

            var options = Ui("Options", menus.transform, 0, 200);
            var optButtonGo = Button("OptionsButton", clerical.transform, "Options").gameObject;
            var hide = optButtonGo.AddComponent<hideOptions>();
            // hideOptions toggles the options panel. openClr and closedClr are white and gray.
            hide.optMenu = options; hide.openClr = Color.white; hide.closedClr = Color.gray;
            Tools.AddPersistentListener(optButtonGo.GetComponent<Button>().onClick, hide.toggleOptMenu);

            var timeline = Ui("Timeline", menus.transform, 0, -300, 800, 100);
            var m = timeline.AddComponent<menu>();
            Button("UndoHistory", clerical.transform, "Undo history", m.toggleUndoMenu);
            Button("ClearHistory", clerical.transform, "Clear history", m.clearUndoHistory);
            // The undo slider runs 0 to 1 from 0.5. It starts hidden, and menu holds it as
            // undoSlider.
            var slider = Slider("UndoSlider", timeline.transform, 0, 1, 0.5f);
            slider.gameObject.AddComponent<rescaleSlider>().menu = timeline;
            // The value is ignored; ifSliding is called on each change.
            Tools.AddPersistentListener(slider.onValueChanged, (float v) => m.ifSliding());
            slider.gameObject.SetActive(false);
            m.frame = frame; m.ground = ground; m.mainScript = cam; m.undoSlider = slider.gameObject;
            var alias = Input("Alias", options.transform, m.setAlias);
            alias.gameObject.AddComponent<ScaleOnMouseover>();
            m.playerAliasField = alias.gameObject;
            m.SSAOToggle = Toggle("SSAO", options.transform, m.setSSOA).gameObject;
            m.AAToggle = Toggle("AA", options.transform, m.setAA).gameObject;
            m.shellsToggle = Toggle("Shells", options.transform, m.setShells);
            m.invertToggle = Toggle("InvertLook", options.transform, m.setInv);
            // Look sensitivity runs 2 to 200, starting at 60. adjust is called without the value.
            var look = Slider("LookSensitivity", options.transform, 2, 200, 60);
            var lookAdj = look.gameObject.AddComponent<adjustLookSense>();
            lookAdj.player = player; lookAdj.cam = cam;
            Tools.AddPersistentListener(look.onValueChanged, (float v) => lookAdj.adjust());
            // Move speed runs 5 to 50, starting at 10. adjust is called without the value.
            var move = Slider("MoveSpeed", options.transform, 5, 50, 10);
            var moveAdj = move.gameObject.AddComponent<adjustMoveSense>();
            moveAdj.player = player;
            Tools.AddPersistentListener(move.onValueChanged, (float v) => moveAdj.adjust());
            m.partsMenu = partsPanel; m.optMenu = options; m.optButton = optButtonGo; m.clericalButtons = clerical;

            var side = Ui("SideMenus", menus.transform);
            var smm = side.AddComponent<sideMenuManager>();
            // sideMenus index 0 is Build and 1 is Statistics. The tab buttons pass those same
            // indices to CycleIndex.
            smm.canvas = (RectTransform)canvas.transform; smm.indexMenu = (RectTransform)Ui("Index", side.transform).transform;
            smm.sideMenus = new[] { (RectTransform)Ui("Build", side.transform).transform, (RectTransform)Ui("Statistics", side.transform).transform };
            smm.spacings = new[] { 0, 1 }; smm.speed = 5;
            Tools.AddIntPersistentListener(Button("BuildTab", smm.indexMenu, "Build").onClick, smm.CycleIndex, 0);
            Tools.AddIntPersistentListener(Button("StatisticsTab", smm.indexMenu, "Statistics").onClick, smm.CycleIndex, 1);

            // the chalkboard and the class meters (garage)
            var board = Ui("Chalkboard", smm.sideMenus[1]);
            Set(g, "fc", cam.GetComponent<focus>());
            g.primaryScript = cam; g.nameSaver = saveField.gameObject; g.nameLoader = loadGo; g.menus = timeline;
            // The garage text fields below are set by name through Set, each pointing at a new
            // label on the chalkboard.
            Set(g, "partCountText", Label("PartCount", board.transform, "0"));
            Set(g, "firepowerText", Label("Firepower", board.transform));
            Set(g, "totalPressureText", Label("Pressure", board.transform));
            Set(g, "totalDrawText", Label("Draw", board.transform));
            Set(g, "rawFirepowerText", Label("RawFirepower", board.transform));
            g.armorDisp = Label("HP", board.transform).gameObject;
            g.cpuDisp = Label("DrawRatio", board.transform).gameObject;
            g.massDisp = Label("Mass", board.transform).gameObject;
            g.costDisp = Label("Lift", board.transform).gameObject;
            g.partNameDisp = Label("PartNames", board.transform).gameObject;
            g.partCountDisp = Label("PartCounts", board.transform).gameObject;
            Set(g, "movementDrawText", Label("MovementDraw", board.transform));
            Set(g, "WeaponDrawText", Label("WeaponDraw", board.transform));
            Set(g, "UtilityDrawText", Label("UtilityDraw", board.transform));
            var groups = new Text[4];
            // The labels are named Group1 to Group4, one per weapon group, matching groupCt = 4
            // set below.
            for (int i = 0; i < 4; i++) groups[i] = Label("Group" + (i + 1), board.transform);
            Set(g, "WeaponDrawsText", groups);
            Set(g, "partCountHUDText", partCountHUD);
            g.XCOM = xcom; g.YCOM = ycom; g.ZCOM = zcom; g.fpMult = 1; g.groupCt = 4;
            var meters = Ui("Meters", smm.sideMenus[1]);
            Set(g, "compMeterAnim", meters.AddComponent<Animator>());
            // Three classes times four kinds gives 12 rects, each 20 by 100. They are set into
            // fields named class + "Meter" + kind, e.g. "lightMeterLift" or "heavyMeterNextFp".
            foreach (var cls in new[] { "light", "medium", "heavy" })
                foreach (var kind in new[] { "Lift", "Mass", "Fp", "NextFp" })
                    Set(g, cls + "Meter" + kind, (RectTransform)Ui(cls + kind, meters.transform, 0, 0, 20, 100).transform);
            // The per-class maxima are 3000, 8000 and 15000.
            Set(g, "maxLight", 3000f); Set(g, "maxMedium", 8000f); Set(g, "maxHeavy", 15000f);
            g.verifProg = verifProg; g.verificationMeter = verification;
            Set(g, "warnings", warningList.ToArray());
            Set(g, "deleteConfirmationButton", confirm);

            // the camera's part placing (focus) and the fly camera
            var f = cam.GetComponent<focus>();
            f.placementSound = sound;
            // ghostOn is translucent green and ghostOff faint white. ghostOffRed is translucent
            // red, and the invalid material is solid red.
            f.ghostOn = Mat("ghostOn", new Color(0, 1, 0, 0.5f)); f.ghostOff = Mat("ghostOff", new Color(1, 1, 1, 0.2f));
            f.ghostOffRed = Mat("ghostOffRed", new Color(1, 0, 0, 0.5f)); f.invalidMaterial = Mat("invalid", Color.red);
            f.wand = wand; f.ghostCube = ghost; f.ghostCubeM = ghostM; f.garageFunctions = ground;
            f.menus = timeline; f.HUD = hud; f.cubeStatDisps = statDisps; f.cubeStatNames = statNames;
            Set(f, "statsContent", statsContent);
            f.cubeNameDisp = cubeName.gameObject; f.depot = depotGo; f.bpfPrefab = bpf; f.targetInfo = tipGo;
            // The player and the camera reference each other: playercontroller gets focus, and
            // camera gets the player.
            player.GetComponent<playercontroller>().f = f;
            cam.GetComponent<camera>().player = player;

            // the tutorial quest
            var qm = Go("QuestManager", null, typeof(QuestManager)).GetComponent<QuestManager>();
            // There is one quest. Its ten stage values run 5 to 95 in steps of 10, and all ten
            // stageComplete flags start false.
            qm.quests = new[]
            {
                new Quest { questMenu = questMenu, questName = "Build Tutorial", stages = new[] { 5, 15, 25, 35, 45, 55, 65, 75, 85, 95 },
                    stageComplete = new bool[10], stageDescription = stageText }
            };

            // H13 launch (lobby helper's block): migrateToBattle on the Launch button, its warnings, the bottle prefab
            var launch = Button("Launch", clerical.transform, "Launch").gameObject;
            var mtb = launch.AddComponent<migrateToBattle>();
            // Both buttons call migrate with a scene name. "multiplayerLobby" is the lobby scene
            // name that LobbyScene sets as net.lobbyScene.
            Tools.AddStringPersistentListener(launch.GetComponent<Button>().onClick, mtb.migrate, "multiplayerLobby");
            Tools.AddStringPersistentListener(Button("Sandbox", clerical.transform, "Sandbox").onClick, mtb.migrate, "sandbox");
            // The bottle prefab is a bare object with a localPlayer component.
            mtb.ground = ground; mtb.cam = cam; mtb.bottle = Asset(() => new GameObject("Bottle", typeof(localPlayer)));
            // RequireVerification is set true by name.
            Set(mtb, "RequireVerification", true);
            var launchWarnings = Ui("LaunchWarnings", hud.transform);
            // The local helper W makes a hidden label whose text and name are the same string.
            GameObject W(string text) { var w = Label(text, launchWarnings.transform, text).gameObject; w.SetActive(false); return w; }
            // The eight launch warnings are separate objects from the garage's warning labels,
            // even where the text is the same.
            mtb.warning = W("More than one piece"); mtb.vFailedWarning = W("Verification failed"); mtb.warcrimeWarning = W("Too much firepower");
            mtb.pctWarning = W("Over 700 parts"); mtb.respawnWarning = W("No respawn chamber"); mtb.tooMuchLiftWarning = W("Too much lift");
            mtb.notEnoughLiftWarning = W("Not enough lift"); mtb.tooMuchMassWarning = W("Over 30000 mass");
        }
    }
}
