/*
 * Plays the hangar jobs through typed shell commands and checks the results in the part grid, the
 * UI texts and the focus and garage components. The small helpers at the top read the live scene:
 * cells of garage.cubes, part names, materials and the text after a printed path. Every test
 * starts from the default Skiff that the base class loads, or clears it first. Many asserts rest
 * on the mirror rule that the placements show: x pairs with 48 minus x, so 20 pairs with 28, 25
 * with 23, and 24 with itself.
 */
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>The hangar jobs H1-H12, played through the typed commands.</summary>
    public class HangarTests : HostTest
    {
        /// <summary>
        /// Scene paths used to address the menus, the part picker's buttons and the statistics
        /// chalkboard; each ends in a slash so a child name can be appended.
        /// </summary>
        const string Menus = "Canvas/Menus/", Buttons = "Canvas/Menus/PartsMenu/Depot/Port/Buttons/", Board = "Canvas/Menus/SideMenus/Statistics/Chalkboard/";

        /// <summary>
        /// Read afresh on each use, so after a restart it reaches the garage component in the new
        /// scene.
        /// </summary>
        static garage G { get { return garage.garageObj.GetComponent<garage>(); } }
        static focus F { get { return Camera.main.GetComponent<focus>(); } }
        /// <summary>
        /// The grid cell at integer coordinates; it holds null where no part stands.
        /// </summary>
        static GameObject At(int x, int y, int z) { return garage.cubes[x, y, z]; }
        /// <summary>
        /// Returns null for an empty cell instead of throwing, so Assert.Null can be used on a
        /// name.
        /// </summary>
        static string Name(int x, int y, int z) { var g = At(x, y, z); return g == null ? null : g.GetComponent<cubeProps>().cubeName; }
        /// <summary>
        /// True only when every renderer in the part and its children uses m as its shared
        /// material; a part with no renderers also yields true.
        /// </summary>
        static bool Painted(GameObject part, Material m) { return part.GetComponentsInChildren<Renderer>().All(r => r.sharedMaterial == m); }
        /// <summary>
        /// Skips the first path.Length + 2 characters of the reply; for "Canvas/HUD/PartCount" (20
        /// characters) it drops 22 and keeps the value after them.
        /// </summary>
        string Print(string path) { return Run("print " + path).Substring(path.Length + 2); }

        /// <summary>
        /// The menus are opened with tab, Clear is clicked, and a second tab shuts them, so the
        /// next aim or click acts on the build.
        /// </summary>
        void ClearHangar() { Run("press tab", "click " + Menus + "Clerical/Clear", "press tab"); }
        /// <summary>
        /// Picks a part from the depot buttons with the same open, click and close sequence as
        /// ClearHangar.
        /// </summary>
        void Pick(string part) { Run("press tab", "click " + Buttons + part, "press tab"); }
        /// <summary>
        /// Aims at y -0.5, the ground face under the bottom layer; the asserts then find the part
        /// at y 0.
        /// </summary>
        void PlaceOnGround(int x, int z) { Run("aim " + x + " -0.5 " + z, "press lmb"); }

        /// <summary>
        /// After a clear, one left click places a part and its mirror. A click past the x edge adds
        /// nothing. A click past the z edge moves the whole build one step along z and then places
        /// the new pair at z 0.
        /// </summary>
        [Fact]
        public void H1_PlacesPartsWithGhostMirrorAndShift()
        {
            ClearHangar();
            Run("aim 20 -0.5 15");
            // The ghost shows the placeable colour before anything is placed.
            Assert.True(Painted(F.ghostCube, F.ghostOn));
            Run("press lmb");
            Assert.Equal("Hull Block", Name(20, 0, 15));
            Assert.Equal("Hull Block", Name(28, 0, 15));   // the mirrored copy
            // Aiming at y 0.5 hits the top face of the part at y 0, so the new part goes to y 1
            // and is mirrored as well.
            Run("aim 20 0.5 15", "press lmb");              // on top of the part
            Assert.Equal("Hull Block", Name(20, 1, 15));
            PlaceOnGround(-1, 15);                           // past the x edge: mirror mode shifts nothing across its line
            Assert.Null(At(0, 0, 15));
            Assert.Equal("Hull Block", Name(20, 0, 15));
            // Two pairs: the ground pair and the stacked pair.
            Assert.Equal(4, G.partCount);
            PlaceOnGround(20, -1);                           // past the z edge: the build shifts forward by one
            Assert.Equal("Hull Block", Name(20, 0, 0));
            Assert.Equal("Hull Block", Name(28, 0, 0));
            // The stacked mirror part, first at (28, 1, 15), is found one step further along z.
            Assert.Equal("Hull Block", Name(28, 1, 16));
            // The shift keeps the four parts and adds the new pair, making 6.
            Assert.Equal(6, G.partCount);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Deleting one part of the 16 in the Skiff leaves 15. Only the part that rested on it is
        /// painted as invalid; parts that still have support keep their materials.
        /// </summary>
        [Fact]
        public void H2_DeletingCutsOffPiecesAndMarksThemInvalid()
        {
            // The aim point at z 22.5 lies on a face of the cell at z 23, which is the cell that
            // the right click empties.
            Run("aim 25 1 22.5", "press rmb");              // the Skiff's engine; the respawn chamber in its mirror cell is another part and stays
            Assert.Null(At(25, 1, 23));
            Assert.Equal("Respawn Chamber", Name(23, 1, 23));
            Assert.Equal(15, G.partCount);
            Assert.True(Painted(At(25, 2, 23), F.invalidMaterial));   // the balloon that stood on the engine
            Assert.False(Painted(At(23, 2, 23), F.invalidMaterial));
            Assert.False(Painted(At(24, 1, 24), F.invalidMaterial));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// The weapon filter narrows the picker's button labels. Picking the cannon sets focus.pInd
        /// and fills the name and stat cards. F and R change the orientation of the next placed
        /// part, and the eyedropper copies the part index from a placed helm.
        /// </summary>
        [Fact]
        public void H3_ChoosesPartsByPickerFilterAndEyedropperAndTurnsThem()
        {
            Run("press tab", "click " + Menus + "PartsMenu/Depot/Filters/weapon");
            // Reads every Text under the buttons container, so the asserts check which parts the
            // filter left listed.
            var labels = Shell.Find(Buttons.TrimEnd('/')).GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToList();
            Assert.Contains("Fixed Cannon", labels);
            Assert.DoesNotContain("Helm", labels);
            Run("click " + Buttons + "Fixed Cannon");
            Assert.Equal(Catalog.Cannon, F.pInd);
            Assert.Equal("Fixed Cannon", Print(Menus + "PartsMenu/PartName"));
            Assert.Equal("15", Print(Menus + "PartsMenu/Cards/Card0/Value"));
            Assert.Equal("Mass", Print(Menus + "PartsMenu/Cards/Card0/Name"));
            Assert.Equal("inactive", Print(Menus + "PartsMenu/Cards/Card4"));   // no thrust
            // The menus are shut before F is pressed, so F turns the part being placed rather than
            // acting on a menu.
            Run("press tab", "press f");
            PlaceOnGround(20, 15);
            // After one F the placed cannon faces 90 degrees about y; the tolerance is one decimal
            // place.
            Assert.Equal(90f, At(20, 0, 15).transform.eulerAngles.y, 1);
            Run("press r", "press r");                      // bottom face, top face, then a side face
            PlaceOnGround(20, 10);
            // A dot product of 0 between the part's up axis and the world up means the part lies
            // on its side.
            Assert.Equal(0f, Vector3.Dot(At(20, 0, 10).transform.up, Vector3.up), 3);   // lies on its side
            Run("aim 24 1 23.5", "press pickcube");        // eyedropper on the Skiff's helm
            Assert.Equal(Catalog.Helm, F.pInd);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Each fixed cannon adds 15 to its group's figure on the chalkboard: the Skiff's one gives
        /// 15, and two more give 45. Key 2 moves the aimed cannon into the group stored at index 1,
        /// which the board lists as Group2 and the tooltip shows as 2.
        /// </summary>
        [Fact]
        public void H4_WeaponGroupsAndTheirDrawBoards()
        {
            Assert.Equal("15", Print(Board + "Group1"));    // the Skiff's cannon
            Pick("Fixed Cannon");
            PlaceOnGround(20, 15);                           // a cannon and its mirror, both in group 1
            Assert.Equal("45", Print(Board + "Group1"));
            // Aim at the cannon and press 2 to regroup it.
            Run("aim 20 0 15", "press 2");
            var cannon = At(20, 0, 15).GetComponent<cubeProps>();
            Assert.Equal(1, cannon.groupNum);
            // Checks that the group's list holds the cannon's GameObject as well as its groupNum.
            Assert.Contains(cannon.gameObject, G.weaponGroups[1]);
            // Moving one cannon out leaves 30 in Group1 and puts 15 in Group2.
            Assert.Equal("30", Print(Board + "Group1"));
            Assert.Equal("15", Print(Board + "Group2"));
            Assert.Equal("2", Print("Canvas/HUD/Tooltip/e2"));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Compares the part counter, the chalkboard figures, the centre of mass marker, the mass
        /// meter, the lift warning and the hover tooltip with the Skiff, and again after a clear
        /// and one mirrored placement.
        /// </summary>
        [Fact]
        public void H5_ShipStatisticsWarningsAndTooltips()
        {
            Assert.Equal("16/700", Print("Canvas/HUD/PartCount"));
            Assert.Equal("173", Print(Board + "Mass"));
            Assert.Equal("180", Print(Board + "Lift"));
            ClearHangar();
            // A single ground pair after the clear: 2 parts with a total mass of 20, matching the
            // tooltip's 10 for each.
            PlaceOnGround(20, 15);
            Assert.Equal("2/700", Print("Canvas/HUD/PartCount"));
            Assert.Equal("200", Print(Board + "HP"));
            Assert.Equal("20", Print(Board + "Mass"));
            // The marker's x of 24 lies midway between the pair at 20 and 28.
            Assert.Equal(new Vector3(24, 24, 15), G.YCOM.transform.position);   // centre of mass marker
            // The meter height expected is 100 × 20 × 10 / 3000 ≈ 66.67, to two decimals.
            Assert.Equal(100f * 20 * 10 / 3000, ((RectTransform)Shell.Find(Board.Replace("Chalkboard/", "Meters/lightMass")).transform).sizeDelta.y, 2);
            // One frame is run before the warning is read.
            Run("frames 1");
            Assert.Equal("Not enough lift", Print("Canvas/HUD/Warnings/Not enough lift"));
            Run("aim 20 0 15");
            Assert.Equal("10", Print("Canvas/HUD/Tooltip/e0"));
            Assert.Equal("Mass", Print("Canvas/HUD/Tooltip/e0l"));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Undo and redo go one step at a time: the first undo removes the mirror copy, the second
        /// the original, and two redos bring both back. The undo history window then shows three
        /// rollback marks, and clicking one restores the build state that mark holds.
        /// </summary>
        [Fact]
        public void H6_UndoRedoByKeysAndTimeline()
        {
            ClearHangar();
            PlaceOnGround(20, 15);
            Run("press undoZ");
            Assert.Null(At(28, 0, 15));
            Run("press undoZ");
            Assert.Null(At(20, 0, 15));
            Run("press redoY", "press redoY");
            Assert.NotNull(At(20, 0, 15));
            Assert.NotNull(At(28, 0, 15));
            Run("press tab", "click " + Menus + "Clerical/UndoHistory");
            // Counts only the direct children of the timeline that carry a rollback component, so
            // other children do not affect the count.
            Assert.Equal(3, Shell.Find(Menus + "Timeline").transform.Cast<Transform>().Count(t => t.GetComponent<rollback>() != null));
            Run("click " + Menus + "Timeline/frame(Clone)");   // the oldest mark: before both placements
            Assert.Null(At(20, 0, 15));
            Assert.Null(At(28, 0, 15));
            Assert.Equal(0, G.partCount);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Each shift key moves the whole build one cell, traced here by the helm at (24, 1, 24).
        /// Rotate Build turns the build while keeping all 16 parts.
        /// </summary>
        [Fact]
        public void H7_ShiftsAndRotatesTheBuild()
        {
            Run("press shiftL");
            // shiftL lowers x by one.
            Assert.Equal("Helm", Name(23, 1, 24));
            Run("press shiftR", "press shiftU");
            // shiftR returns x to 24 and shiftU raises y to 2.
            Assert.Equal("Helm", Name(24, 2, 24));
            Run("press shiftD", "press shiftF");
            // shiftD returns y to 1 and shiftF raises z to 25; shiftB then brings z back to 24.
            Assert.Equal("Helm", Name(24, 1, 25));
            Run("press shiftB");
            Assert.Equal("Helm", Name(24, 1, 24));
            Run("press tab", "click " + Menus + "Clerical/RotateBuild");
            // After the rotation the cannon and the ballast stand on either side of x 24 in row z
            // 24.
            Assert.Equal("Fixed Cannon", Name(23, 1, 24));
            Assert.Equal("Ballast", Name(25, 1, 24));
            Assert.Equal(16, G.partCount);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Saves the build under a typed name into DataPath as name.ship and lists the saves in the
        /// Load dropdown. A load replaces the build, and the delete button with its confirmation
        /// removes the chosen file. A file that cannot be read logs one serialization error and can
        /// then be overwritten by a save.
        /// </summary>
        [Fact]
        public void H8_SavesListsLoadsAndDeletesByName()
        {
            Assert.True(File.Exists(Path.Combine(DataPath, "Skiff.ship")));   // the default ship, written at the first start
            ClearHangar();
            PlaceOnGround(20, 15);
            string c = Menus + "Clerical/";
            Run("press tab", "type " + c + "SaveName Brig", "click " + c + "Save");
            Assert.True(File.Exists(Path.Combine(DataPath, "Brig.ship")));
            // The dropdown's order is not assumed; later choices use IndexOf and the options are
            // sorted before comparing.
            var options = Shell.Find(c + "Load").GetComponent<UnityEngine.UI.Dropdown>().options.Select(o => o.text).ToList();
            Assert.Equal(new[] { "Brig", "Skiff" }, options.OrderBy(o => o));
            Run("choose " + c + "Load " + options.IndexOf("Skiff"), "click " + c + "LoadButton");
            Assert.Equal(16, G.partCount);
            Assert.Equal("Helm", Name(24, 1, 24));
            Run("choose " + c + "Load " + options.IndexOf("Brig"), "click " + c + "LoadButton");
            Assert.Equal(2, G.partCount);
            Assert.Equal("Hull Block", Name(28, 0, 15));
            // Index 1 is used as it stands, so the file removed is whichever option the dropdown
            // listed second.
            Run("choose " + c + "Load 1", "click " + c + "Delete", "click " + c + "ConfirmDelete");   // the last one listed
            Assert.False(File.Exists(Path.Combine(DataPath, options[1] + ".ship")));
            // After the delete the dropdown shows the option listed first.
            Assert.Equal(options[0], Print(c + "Load"));
            Assert.Empty(Engine.Errors);
            File.WriteAllBytes(Path.Combine(DataPath, "Wreck.ship"), new byte[] { 1, 2, 3 });   // an unreadable file fails to load, and a save over it works
            // A restart reads the folder again, so the hand-written Wreck file appears in the
            // fresh dropdown.
            Shell.Start();
            options = Shell.Find(c + "Load").GetComponent<UnityEngine.UI.Dropdown>().options.Select(o => o.text).ToList();
            Run("press tab", "choose " + c + "Load " + options.IndexOf("Wreck"), "click " + c + "LoadButton", "type " + c + "SaveName Wreck", "click " + c + "Save");
            // The failed load is the only error recorded; the save that follows adds none.
            Assert.IsType<System.Runtime.Serialization.SerializationException>(Assert.Single(Engine.Errors));
            // The save has replaced the three bytes with a full ship file.
            Assert.True(new FileInfo(Path.Combine(DataPath, "Wreck.ship")).Length > 3);
        }

        /// <summary>
        /// K stores the build and L puts it back, even after a Clear has emptied the grid.
        /// </summary>
        [Fact]
        public void H9_QuickSnapshotAndClear()
        {
            Run("press k");
            ClearHangar();
            Assert.Equal(0, G.partCount);
            Assert.Null(At(24, 1, 24));
            Run("press l");
            Assert.Equal(16, G.partCount);
            Assert.Equal("Helm", Name(24, 1, 24));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Opening the menus slides the clerical panel from x 800 to 400 over 30 frames. Hovering a
        /// button scales it to 1.1 and plays the mouseover sound. The cursor is free while the
        /// menus are open and locked once they close. The options take effect at once and read back
        /// the same after Shell.Start.
        /// </summary>
        [Fact]
        public void H10_OptionsAreKeptAcrossARestart()
        {
            var clerical = Shell.Find(Menus + "Clerical").transform;
            // Thirty frames give the panel time to settle before its position is read.
            Run("frames 30");
            Assert.Equal(800f, clerical.localPosition.x);   // closed off-screen; it slides in on tab
            Run("press tab", "frames 30", "hover " + Menus + "Clerical/Save");
            Assert.Equal(400f, clerical.localPosition.x);
            Assert.Equal(1.1f, Shell.Find(Menus + "Clerical/Save").transform.localScale.x, 3);
            Assert.True(UIAudiomanager.UIAM.mouseover.isPlaying);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            string o = Menus + "Options/";
            // Sets the alias, toggles four switches and sets two sliders through their set_value
            // methods; the last tab closes the menus.
            Run("click " + Menus + "Clerical/OptionsButton", "type " + o + "Alias Ace", "click " + o + "SSAO", "click " + o + "AA",
                "click " + o + "Shells", "click " + o + "InvertLook",
                "call " + o + "LookSensitivity Slider set_value 120", "call " + o + "MoveSpeed Slider set_value 20", "press tab");
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // An invert value of -1 is what the Invert Look toggle sets.
            Assert.Equal(-1, F.GetComponent<camera>().invert);
            Assert.Equal(20f, Object.FindObjectOfType<playercontroller>().speedMax);

            // Starts the program again in the same data folder, so only what was written to disk
            // can carry over.
            Shell.Start();
            Run("press tab", "click " + Menus + "Clerical/OptionsButton");
            Assert.Equal("Ace", Print(o + "Alias"));
            foreach (var t in new[] { "SSAO", "AA", "Shells", "InvertLook" }) Assert.Equal("on", Print(o + t));
            Assert.Equal("120", Print(o + "LookSensitivity"));
            Assert.Equal(120f, F.GetComponent<camera>().sensitivity);
            Assert.Equal(-1, F.GetComponent<camera>().invert);
            Assert.Equal(20f, Object.FindObjectOfType<playercontroller>().speedMax);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Ten frames of each input axis move and turn the player; the asserts give the resulting
        /// position and angles to two or one decimals.
        /// </summary>
        [Fact]
        public void H11_FlyCameraMovesTurnsAndPitches()
        {
            var player = Object.FindObjectOfType<playercontroller>().transform;
            Run("axis Vertical 1", "frames 10", "axis Vertical 0");
            Assert.Equal(12f, player.position.z, 2);
            Run("axis Jump 1", "frames 10", "axis Jump 0");
            Assert.Equal(6f, player.position.y, 2);
            Run("axis Mouse X 1", "frames 10", "axis Mouse X 0", "axis Mouse Y 1", "frames 10", "axis Mouse Y 0");
            Assert.Equal(12f, player.eulerAngles.y, 1);
            // Unity reports local Euler angles between 0 and 360, so a pitch of -12 degrees reads
            // as 348.
            Assert.Equal(360f - 12f, Camera.main.transform.localEulerAngles.x, 1);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Each action of the build tutorial changes the objective text to the next stage, and the
        /// last action leaves every entry of stageComplete true.
        /// </summary>
        [Fact]
        public void H12_TutorialQuestAdvancesToTheEnd()
        {
            var quest = QuestManager.qm.quests[0];
            // The text component is read directly because the HUD is hidden while the menus are
            // open.
            var objective = quest.questMenu.objectiveText;   // Canvas/HUD/Quest/Objective (the HUD hides while the menus are open)
            Assert.Equal("Press Tab to open the menus", objective.text);
            // The helm is picked while the menus are still open; the next line's first tab closes
            // them.
            Run("press tab", "click " + Menus + "Clerical/Clear", "click " + Buttons + "Helm");
            Assert.Equal("Turn the helm with the wheel or F", objective.text);
            // One frame of wheel input turns the helm before it is placed.
            Run("press tab", "axis Wheel 1", "frames 1", "axis Wheel 0");
            PlaceOnGround(24, 15);
            Assert.Equal("Shift the build with the shift keys", objective.text);
            Run("press shiftR");
            Assert.Equal("Add balloons until lift exceeds mass", objective.text);
            Pick("Balloon");
            PlaceOnGround(24, 9);
            Assert.Equal("Add ballast", objective.text);     // the cleared Skiff's ballast, propeller and rudder count no more
            int z = 10;
            // Places each part on its own cell along x 24, from z 10 to z 14.
            foreach (var part in new[] { "Balloon", "Ballast", "Propeller", "Rudder", "Engine" }) { Pick(part); PlaceOnGround(24, z++); }
            Assert.Equal("Build Tutorial complete", objective.text);
            Assert.All(quest.stageComplete, Assert.True);
            Assert.Empty(Engine.Errors);
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void AHelmOnASideFaceShowsARedGhostAndIsNotPlaced()
        {
            ClearHangar();
            PlaceOnGround(20, 15);
            Pick("Helm");
            Run("aim 20.5 0 15");
            Assert.True(Painted(F.ghostCube, F.ghostOffRed));
            Run("press lmb");
            Assert.Null(At(21, 0, 15));
            Assert.Equal(2, G.partCount);
        }

        [Fact]
        public void APartOnTheMirrorLineIsPlacedOnce()
        {
            ClearHangar();
            PlaceOnGround(24, 15);                           // its mirror cell is its own cell, now taken
            Assert.Equal("Hull Block", Name(24, 0, 15));
            Assert.Equal(1, G.partCount);
        }

        [Fact]
        public void TheBuildDoesNotShiftThroughTheFloor()
        {
            Run("press shiftD");
            Assert.Equal("Helm", Name(24, 1, 24));
            Assert.Equal("Hull Block", Name(24, 0, 23));
        }

        [Fact]
        public void LoadingANameWithNoFileChangesNothing()
        {
            File.Delete(Path.Combine(DataPath, "Skiff.ship"));
            // The Load dropdown is not set, so the load button is pressed with whatever the
            // dropdown holds by default.
            Run("press tab", "click " + Menus + "Clerical/Clear", "click " + Menus + "Clerical/LoadButton");
            Assert.Equal(0, G.partCount);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void UndoingADeleteBringsTheWeaponBackToItsGroup()
        {
            Pick("Fixed Cannon");
            PlaceOnGround(20, 15);
            Run("aim 20 0 15", "press rmb");
            Assert.Null(At(28, 0, 15));
            Assert.Equal("15", Print(Board + "Group1"));
            Run("press undoZ", "press undoZ");
            Assert.Equal("Fixed Cannon", Name(20, 0, 15));
            Assert.Equal("Fixed Cannon", Name(28, 0, 15));
            Assert.Equal("45", Print(Board + "Group1"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ALongHistoryScrollsItsTimelineWithTheSlider()
        {
            for (int i = 0; i < 36; i++) Run("press shiftL", "press shiftR");
            Run("press tab", "click " + Menus + "Clerical/UndoHistory");
            Assert.Equal("0.5", Print(Menus + "Timeline/UndoSlider"));
            // Holds one mark's RectTransform so its x can be compared before and after the slider
            // moves.
            var mark = (RectTransform)Shell.Find(Menus + "Timeline/frame(Clone)").transform;
            float x = mark.anchoredPosition.x;
            Run("call " + Menus + "Timeline/UndoSlider Slider set_value 1");
            Assert.True(mark.anchoredPosition.x < x);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void UndoStopsAtTheStartOfTheHistory()
        {
            ClearHangar();
            PlaceOnGround(20, 15);
            Run("press undoZ", "press undoZ", "press undoZ");
            Assert.Equal(2, F.undoVal);
            Assert.Equal(0, G.partCount);
            Assert.Empty(Engine.Errors);
        }
    }
}
