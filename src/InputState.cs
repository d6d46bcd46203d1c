/*
 * Tracks the keyboard and one chosen gamepad across frames, so callers can detect the frame in
 * which a key or button goes down or up. Update must run once per frame before the Is queries,
 * because each query compares the state just read with the one from the call before. Padnum_decide
 * picks the gamepad, and Player_num maps it to a position in the signed-in gamer list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

class InputState
{
    public GamePadState PreviousGamePadState;
    public GamePadState GamePadState;
    public KeyboardState PreviousKeyboardState;
    public KeyboardState KeyboardState;

    public PlayerIndex Padnum = PlayerIndex.One;
    private int player_num = 0;

    public bool padnum_decided = false;

    public InputState()
    {
        Padnum = PlayerIndex.One;
        Padnum = PlayerIndex.One;
        player_num = 0;

        padnum_decided = false;

    }
    /// <summary>
    /// Reads KeyboardState from the last Update. Pads are tested from One to Four and later matches
    /// overwrite earlier ones, so if pads Two and Four both hold Start, Four is chosen.
    /// </summary>
    public void Padnum_decide()
    {
        // Keyboard A chooses pad One but leaves player_num as it was.
        if (KeyboardState.IsKeyDown(Keys.A))
        {
            padnum_decided = true;
            Padnum = PlayerIndex.One;
        }

        GamePadState one = GamePad.GetState(PlayerIndex.One);
        if (one.IsButtonDown(Buttons.Start))
        {
            padnum_decided = true;
            Padnum = PlayerIndex.One;
            player_num = 0;
        }

        GamePadState two = GamePad.GetState(PlayerIndex.Two);
        if (two.IsButtonDown(Buttons.Start))
        {
            padnum_decided = true;
            Padnum = PlayerIndex.Two;
            player_num = 1;
        }

        GamePadState three = GamePad.GetState(PlayerIndex.Three);
        if (three.IsButtonDown(Buttons.Start))
        {
            padnum_decided = true;
            Padnum = PlayerIndex.Three;
            player_num = 2;
        }

        GamePadState four = GamePad.GetState(PlayerIndex.Four);
        if (four.IsButtonDown(Buttons.Start))
        {
            padnum_decided = true;
            Padnum = PlayerIndex.Four;
            player_num = 3;
        }

        if (Gamer.SignedInGamers.Count == 0)
        {
            player_num = 0;
            return;
        }
        else
        {
            // Takes the index of the last signed-in gamer on Padnum; if none matches, player_num
            // keeps its earlier value.
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == Padnum)
                {
                    player_num = i;
                }
            }
        }

    }

    public int Player_num
    {
        get 
        {
            if (Gamer.SignedInGamers.Count == 0)
            {
                player_num = 0;
                return player_num; 
            }
            else
            {
                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                {
                    if (Gamer.SignedInGamers[i].PlayerIndex == Padnum)
                    {
                        player_num = i;
                    }
                }
                return player_num;
            }
        }
    }

    public void Update()
    {
        // The current state becomes the previous one before the new read, so a second Update in
        // the same frame would hide a press from the queries.
        PreviousGamePadState = GamePadState;
        GamePadState = GamePad.GetState(Padnum);

        PreviousKeyboardState = KeyboardState;
        KeyboardState = Keyboard.GetState();
    }

    /// <summary>
    /// True only in the frame the key changes from up to down; while the key is held, later calls
    /// return false.
    /// </summary>
    public bool IsKeyPress(Keys Key)
    {
        return(KeyboardState.IsKeyDown(Key)
            &&PreviousKeyboardState.IsKeyUp(Key));
    }

    public bool IsKeyRelease(Keys Key)
    {
        return(KeyboardState.IsKeyUp(Key)
            &&PreviousKeyboardState.IsKeyDown(Key));
    }

    public bool IsButtonPress(Buttons Button)
    {
        return (GamePadState.IsButtonDown(Button)
            && PreviousGamePadState.IsButtonUp(Button));
    }

    public bool IsButtonRelease(Buttons Button)
    {
        return (GamePadState.IsButtonUp(Button)
            && PreviousGamePadState.IsButtonDown(Button));
    }
}
