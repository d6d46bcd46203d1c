// Stand-in for the Xbox 360 gamepad device. When no real pad is connected, this component
// attaches an SDL virtual game controller to the SDL library MonoGame has loaded and copies
// the keyboard into it every frame, so GamePad.GetState(PlayerIndex.One) reads the keys.
//
// Keys:
//   W A S D          left stick (drive; menu up/down/left/right)
//   Arrow keys       right stick (turret and cannon)
//   I K J L          D-pad up/down/left/right (crew station, orders; menus)
//   Enter, Space     A (accept; main gun)
//   Backspace        B (back; close briefing; attack order)
//   X                X (machine gun)
//   Y                Y (missile; delete profile)
//   Q / E            left / right shoulder (previous / next tank)
//   Z / C            left / right trigger (missile / camera view)
//   F / R            left / right stick click
//   Escape           Back (pause; back)
//   P                Start (pause)
// While the Guide's keyboard or message box is open (and for keys still held when it closes), the
// keys go to the box, not to the pad, as the console's Guide takes the pad's input.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    public class VirtualGamePad : GameComponent
    {
        const string SDL = "libSDL2-2.0.so.0";

        [StructLayout(LayoutKind.Sequential)]
        struct SDL_VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
            public uint button_mask, axis_mask;
            public IntPtr name, userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        [DllImport(SDL)] static extern int SDL_InitSubSystem(uint flags);
        [DllImport(SDL)] static extern int SDL_JoystickAttachVirtualEx(ref SDL_VirtualJoystickDesc desc);
        [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        // Indexed by SDL_GameControllerButton: A B X Y Back Guide Start LeftStick RightStick
        // LeftShoulder RightShoulder DPadUp DPadDown DPadLeft DPadRight.
        static readonly Keys[][] buttonKeys = {
            new[] { Keys.Enter, Keys.Space }, new[] { Keys.Back }, new[] { Keys.X }, new[] { Keys.Y },
            new[] { Keys.Escape }, new Keys[0], new[] { Keys.P }, new[] { Keys.F }, new[] { Keys.R },
            new[] { Keys.Q }, new[] { Keys.E }, new[] { Keys.I }, new[] { Keys.K }, new[] { Keys.J }, new[] { Keys.L } };

        IntPtr joystick;
        HashSet<Keys> tapped = new HashSet<Keys>();
        HashSet<Keys> held = new HashSet<Keys>();   // keys that were down for the Guide, kept off the pad until released
        bool guideWasVisible;

        public VirtualGamePad(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            if (GamePad.GetState(PlayerIndex.One).IsConnected)
                return;
            SDL_InitSubSystem(0x200 | 0x2000);  // joystick | game controller
            SDL_VirtualJoystickDesc desc = new SDL_VirtualJoystickDesc();
            desc.version = 1;
            desc.type = 1;                      // game controller: SDL maps it from the masks
            desc.naxes = 6;
            desc.nbuttons = 15;
            desc.button_mask = (1u << 15) - 1;
            desc.axis_mask = (1u << 6) - 1;
            desc.name = Marshal.StringToHGlobalAnsi("Keyboard Gamepad");
            int index = SDL_JoystickAttachVirtualEx(ref desc);
            if (index < 0)
                return;
            joystick = SDL_JoystickOpen(index);
            SDL_JoystickSetVirtualAxis(joystick, 4, short.MinValue);
            SDL_JoystickSetVirtualAxis(joystick, 5, short.MinValue);
            Game.Window.KeyDown += (sender, e) => tapped.Add(e.Key);
        }

        public override void Update(GameTime gameTime)
        {
            if (joystick == IntPtr.Zero)
                return;
            KeyboardState keys = Keyboard.GetState();
            held.RemoveWhere(k => keys.IsKeyUp(k));
            if (Guide.IsVisible || guideWasVisible)
            {
                held.UnionWith(keys.GetPressedKeys());
                tapped.Clear();
            }
            guideWasVisible = Guide.IsVisible;
            Func<Keys, bool> down = k => (keys.IsKeyDown(k) || tapped.Contains(k)) && !held.Contains(k);
            for (int b = 0; b < buttonKeys.Length; b++)
                SDL_JoystickSetVirtualButton(joystick, b, (byte)(Array.Exists(buttonKeys[b], k => down(k)) ? 1 : 0));
            Func<Keys, Keys, short> axis = (minus, plus) => (short)((down(plus) ? 32767 : 0) - (down(minus) ? 32767 : 0));
            SDL_JoystickSetVirtualAxis(joystick, 0, axis(Keys.A, Keys.D));
            SDL_JoystickSetVirtualAxis(joystick, 1, axis(Keys.W, Keys.S));      // SDL's Y axis points down
            SDL_JoystickSetVirtualAxis(joystick, 2, axis(Keys.Left, Keys.Right));
            SDL_JoystickSetVirtualAxis(joystick, 3, axis(Keys.Up, Keys.Down));
            SDL_JoystickSetVirtualAxis(joystick, 4, down(Keys.Z) ? short.MaxValue : short.MinValue);
            SDL_JoystickSetVirtualAxis(joystick, 5, down(Keys.C) ? short.MaxValue : short.MinValue);
            tapped.Clear();
            base.Update(gameTime);
        }
    }
}
