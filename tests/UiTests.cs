/*
 * Tests for screen and sub-screen switching, breadcrumb history, overlays, prioritised action
 * listeners and CActionMgrGuard, each run against a fresh MenuScene. MenuScene builds the object
 * tree under one root and then steps the engine a frame so the managers start. Key presses go
 * through EngineLoop steps, so they reach the managers the same way real input would. Disposing
 * the scene destroys the root and everything under it. Objects created outside the root have to be
 * destroyed by the test itself.
 */
using System;
using System.Collections.Generic;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The main menu as the scene holds it: a UI root with the action and UI managers, the main
    /// menu screen showing its help page (whose How to play button opens the how-to-play page),
    /// and the world screen. The managers start on the first frame.
    /// </summary>
    sealed class MenuScene : IDisposable
    {
        /// <summary>
        /// Every object in the scene hangs under this root, so Dispose removes the whole scene in
        /// one call.
        /// </summary>
        public readonly GameObject Root = new GameObject("UI Root");
        public readonly CActionManager Actions;
        public readonly CUIManager UI;
        public readonly IGameScreen Menu;
        public readonly CMainHelpSubScreen Help;
        public readonly CMainSubScreen HowToPlay;
        public readonly CWorldScreen World;

        /// <summary>
        /// The sub-screens are registered and Help is set as the initial one before the first
        /// frame. When the managers start, the menu therefore shows Help.
        /// </summary>
        public MenuScene()
        {
            Actions = Root.AddComponent<CActionManager>();
            UI = Root.AddComponent<CUIManager>();
            Menu = Screen<IGameScreen>(Root, "MainMenuScreen");
            Help = Add<CMainHelpSubScreen>(Menu.gameObject, "Main_Sub_Help");
            Help.buttonTutorial = Add<UIButton>(Help.gameObject, "Tutorial");
            Help.buttonHowToPlay = Add<UIButton>(Help.gameObject, "How to play");
            HowToPlay = Add<CMainSubScreen>(Menu.gameObject, "Main_Sub_HowToPlay");
            HowToPlay.buttonBack = Add<UIButton>(HowToPlay.gameObject, "Back");
            Menu.subScreens.AddRange(new IGameSubScreen[] { Help, HowToPlay });
            Menu.initialSubScreens.Add(Help);
            World = Screen<CWorldScreen>(Root, "WorldScreen");
            // After this frame the menu is the current screen, which the tests check first.
            EngineLoop.Step();
        }

        /// <summary>
        /// Creates a named child object under parent and returns the component added to it.
        /// </summary>
        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Each screen gets a UIPanel on its object next to the screen component.
        /// </summary>
        public static T Screen<T>(GameObject parent, string name) where T : IGameScreen
        {
            T screen = Add<T>(parent, name);
            screen.gameObject.AddComponent<UIPanel>();
            return screen;
        }

        public IGameScreen Current => UI.GetCurrentScreen();

        /// <summary>
        /// Sends Back as an action through the action manager rather than calling GoBack, so any
        /// listener or overlay rule that handles INPUT_GOBACK takes effect.
        /// </summary>
        public void Back() => Actions.Trigger("INPUT_GOBACK", CActionManager.ActionType.START);

        public void Dispose() => UnityEngine.Object.DestroyImmediate(Root);
    }

    public class UiTests
    {
        /// <summary>
        /// Presses the key, then steps two frames before the test reads the result.
        /// </summary>
        static void Press(KeyCode key)
        {
            UnityEngine.Input.PressKey(key);
            EngineLoop.Step(2);
        }

        /// <summary>
        /// For objects created outside Root, which the scene's Dispose does not reach.
        /// </summary>
        static void Destroy(params GameObject[] objects)
        {
            foreach (GameObject go in objects) UnityEngine.Object.DestroyImmediate(go);
        }

        [Fact]
        public void Screens_and_sub_screens_switch_by_name_and_back_returns_to_what_each_showed()
        {
            using var s = new MenuScene();
            Assert.Same(s.Menu, s.Current);
            Assert.True(s.Help.isActive);
            Assert.False(s.World.gameObject.activeSelf);

            // A breadcrumb is saved before each switch, so each GoBack can undo one step.
            s.UI.SaveBreadcrumbCurrent();
            s.UI.SetSubScreen(s.Menu.GetSubScreen("Main_Sub_HowToPlay"));
            Assert.Equal((true, false), (s.HowToPlay.isActive, s.Help.isActive));
            s.UI.SaveBreadcrumbCurrent();
            s.UI.SetActiveScreen("WorldScreen");
            Assert.Equal((s.World, false), (s.Current, s.Menu.gameObject.activeSelf));

            s.UI.GoBack();
            // The first GoBack restores the menu as it was, with How to play showing.
            Assert.Equal((s.Menu, true), (s.Current, s.HowToPlay.isActive));
            s.UI.GoBack();
            Assert.Equal((true, false), (s.Help.isActive, s.HowToPlay.isActive));
        }

        [Fact]
        public void The_world_key_takes_the_world_screen_back_except_while_the_layer_guard_holds_it()
        {
            using var s = new MenuScene();
            s.UI.OpenWorldScreen();
            // With the world screen open, Q returns to the menu.
            Press(KeyCode.Q);
            Assert.Equal((s.Menu, true), (s.Current, s.Help.isActive));

            s.UI.OpenWorldScreen();
            var guard = new CActionMgrGuard();
            // Q stops working here, which shows it is handled by an INPUT_WORLD listener on the
            // world screen object.
            guard.Detach(new[] { "INPUT_WORLD" }, s.World.gameObject);
            Press(KeyCode.Q);
            Assert.Same(s.World, s.Current);

            guard.Restore();
            Press(KeyCode.Q);
            Assert.Same(s.Menu, s.Current);
        }

        [Fact]
        public void The_help_pages_how_to_play_button_opens_its_page_whose_back_button_returns()
        {
            using var s = new MenuScene();
            // Sends a click to the button the way the UI camera would.
            UICamera.Notify(s.Help.buttonHowToPlay.gameObject, "OnClick", null);
            Assert.Equal((true, false), (s.HowToPlay.isActive, s.Help.isActive));

            UICamera.Notify(s.HowToPlay.buttonBack.gameObject, "OnClick", null);
            Assert.Equal((true, false), (s.Help.isActive, s.HowToPlay.isActive));
        }

        [Fact]
        public void A_screen_made_after_start_is_found_and_initialised_once_and_an_unknown_name_changes_nothing()
        {
            using var s = new MenuScene();
            // This screen is built after the managers have started, yet SetActiveScreen still
            // finds it by name.
            var pause = MenuScene.Screen<IGameScreen>(s.Root, "PauseScreen");
            var page = MenuScene.Add<CMainSubScreen>(pause.gameObject, "Pause_Sub_Main");
            pause.subScreens.Add(page);
            pause.initialSubScreens.Add(page);
            var shown = new List<IGameScreen>();
            // Records every screen change, so the test can check that the unknown name fired
            // nothing.
            s.UI.onChangeScreen += shown.Add;

            s.UI.OpenWorldScreen();
            s.UI.SaveBreadcrumbCurrent();
            s.UI.SetActiveScreen("PauseScreen");
            s.UI.SetActiveScreen("NoSuchScreen");
            Assert.Equal((pause, true), (s.Current, page.isActive));

            // The page listens for Back once, so Back goes back one step.
            s.Back();
            Assert.Same(s.World, s.Current);
            // World, then pause, then World again: there is no entry for the unknown name.
            Assert.Equal(new IGameScreen[] { s.World, pause, s.World }, shown);
        }

        [Fact]
        public void A_screen_opened_to_reload_history_goes_back_instead_and_back_without_history_stays()
        {
            using var s = new MenuScene();
            // With empty history, GoBack leaves the menu where it is.
            s.UI.GoBack();
            Assert.Same(s.Menu, s.Current);

            s.UI.SaveBreadcrumbCurrent();
            s.UI.SetSubScreen(s.HowToPlay);
            // With reloadHistory set, the saved breadcrumb is restored instead: the menu comes
            // back with Help, and the world screen stays hidden.
            s.UI.SetActiveScreen(s.World, reloadHistory: true);
            Assert.Equal((s.Menu, true, false), (s.Current, s.Help.isActive, s.World.gameObject.activeSelf));

            // The flag was spent: the next opening shows the screen.
            s.UI.SetActiveScreen(s.World);
            Assert.Same(s.World, s.Current);
        }

        [Fact]
        public void Back_is_ignored_while_the_red_confirm_overlay_is_open()
        {
            using var s = new MenuScene();
            // The overlay is placed under Root, so Dispose removes it.
            var overlay = MenuScene.Add<CGameOverlay>(s.Root, "Red_Confirm_Overlay");
            s.UI.SaveBreadcrumbCurrent();
            s.UI.SetSubScreen(s.HowToPlay);

            s.UI.ShowOverlay("Red_Confirm_Overlay");
            s.Back();
            s.UI.GetOpenOverlay(out CGameOverlay open);
            // Back changed nothing: How to play is still showing and the overlay is still open.
            Assert.Equal((true, overlay), (s.HowToPlay.isActive, open));

            s.UI.HideOverlay(overlay);
            s.Back();
            s.UI.GetOpenOverlay(out open);
            // Once the overlay is hidden, Back returns to Help and no overlay is open.
            Assert.Equal((true, null), (s.Help.isActive, open));
        }

        [Fact]
        public void Only_the_highest_priority_listeners_on_active_objects_hear_an_action()
        {
            using var s = new MenuScene();
            var heard = new List<string>();
            GameObject on = new GameObject("on"), off = new GameObject("off");
            off.SetActive(false);
            // Listeners at default priority: one owned by an active object and one with no owner.
            // The inactive object's listener has priority 5, and the last one has priority -1.
            s.Actions.AddListener("INPUT_DISEASE", t => heard.Add("on"), on);
            s.Actions.AddListener("INPUT_DISEASE", t => heard.Add("free"), null);
            s.Actions.AddListener("INPUT_DISEASE", t => heard.Add("off"), off, 5);
            s.Actions.AddListener("INPUT_DISEASE", t => heard.Add("low"), on, -1);

            Press(KeyCode.E);
            // E triggers INPUT_DISEASE. The priority-5 listener is skipped because its object is
            // inactive, so the default-priority listeners run and the -1 listener never does.
            Assert.Equal(new[] { "on", "free" }, heard);
            heard.Clear();
            off.SetActive(true);
            Press(KeyCode.E);
            // Once its object is active, the priority-5 listener is the only one heard.
            Assert.Equal(new[] { "off" }, heard);
            Destroy(on, off);
        }

        [Fact]
        public void The_guard_detaches_only_its_objects_listeners_once_and_restores_them_with_their_priority()
        {
            using var s = new MenuScene();
            var heard = new List<string>();
            GameObject guarded = new GameObject("guarded"), other = new GameObject("other");
            s.Actions.AddListener("INPUT_SPEED1", t => heard.Add("guarded"), guarded, 2);
            s.Actions.AddListener("INPUT_SPEED1", t => heard.Add("other"), other, 1);
            s.Actions.AddListener("INPUT_SPEED1", t => heard.Add("free"), null, 1);
            var guard = new CActionMgrGuard();

            guard.Detach(new[] { "INPUT_SPEED1" }, guarded);
            // A second Detach without an object detaches nothing more, so the count stays at 1.
            guard.Detach(new[] { "INPUT_SPEED1" });
            s.Actions.Trigger("INPUT_SPEED1", CActionManager.ActionType.START);
            // With the priority-2 listener gone, both priority-1 listeners run, the ownerless one
            // included.
            Assert.Equal(new[] { "other", "free" }, heard);
            Assert.Equal(1, guard.DetachedCount);

            heard.Clear();
            guard.Restore();
            s.Actions.Trigger("INPUT_SPEED1", CActionManager.ActionType.START);
            // Restored at priority 2, the guarded listener again outranks the other two.
            Assert.Equal(new[] { "guarded" }, heard);
            Destroy(guarded, other);
        }
    }
}
