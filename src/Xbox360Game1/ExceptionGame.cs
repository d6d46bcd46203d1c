namespace Xbox360Game1
{
 using System;
 using Microsoft.Xna.Framework;
 using Microsoft.Xna.Framework.Audio;
 using Microsoft.Xna.Framework.Content;
 using Microsoft.Xna.Framework.GamerServices;
 using Microsoft.Xna.Framework.Graphics;
 using Microsoft.Xna.Framework.Input;
 using Microsoft.Xna.Framework.Storage;

 /// <summary>
 /// Sample showing how to implement a top level exception handling game component.
 /// </summary>
 public class ExceptionGame : Game
 {
  #region Fields

  const string errorTitle = "Unexpected Error";
  const string errorMessage = "The game had an unexpected error and had to shut down. We're sorry for the inconvenience.";
  static readonly string[] errorButtons = new string[] { "Exit to Dashboard", "View Error Details" };

  private readonly Exception exception;
  bool shownMessage;


  bool displayException;
  GamePadState currentGamePadState;

  // For rendering the exception text.
  SpriteBatch batch;
  SpriteFont font;
  #endregion
  /// <summary>
  /// Built only after the real game has failed, with the exception that stopped it. Creating the
  /// GraphicsDeviceManager registers it with this Game, so no field needs to hold it.
  /// </summary>
  public ExceptionGame(Exception e)
  {
   GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);

   graphics.PreferredBackBufferWidth = 1280;
   graphics.PreferredBackBufferHeight = 720;

   // Save the exception so we can print it later.
   exception = e;
   Content.RootDirectory = "Content";
   Components.Add(new GamerServicesComponent(this));
   Components.Add(new VirtualGamePad(this));

  }
  #region Load and Update

  protected override void  LoadContent()
  {
   batch = new SpriteBatch(GraphicsDevice);
   font = Content.Load<SpriteFont>(@"Font/Pesca");
  }
  protected override void Update(GameTime gameTime)
  {
   currentGamePadState = GamePad.GetState(PlayerIndex.One);
   // B exits at any time, even while the message box or the error details are showing.
   if (currentGamePadState.Buttons.B == ButtonState.Pressed)
   {
    Exit();
   }
   // Show a non-blocking message box which lets the user
   // exit gracefully instead of immediately crashing.
   if (!shownMessage)
   {
    try
    {
     // Only show the message box if the guide is not currently visible.
     if (!Guide.IsVisible)
     {
      Guide.BeginShowMessageBox(
       PlayerIndex.One,
       errorTitle,
       errorMessage,
       errorButtons,
       0,
       MessageBoxIcon.Error,
       result =>
       {
        int? choice = Guide.EndShowMessageBox(result);

        // Index 1 is "View Error Details" in errorButtons. A null choice (box dismissed) or index
        // 0 leads to Exit.
        if (choice.HasValue && choice.Value == 1)
        {
         // User did not hit 'Exit To dashboard' so must want us to display
         // the exception detail. Note there are a lot of complex ways to achieve this
         // effect. We're using the simplest one possible.
         displayException = true;
        }
        else
        {
         Exit();
        }
       },
       null);

      // Set only once the box has been started, so while the guide is visible the attempt is
      // repeated on the next frame.
      shownMessage = true;
     }
    }

    catch
    {
     // If Guide.BeginShowMessageBox throws then there
     // isn't a lot we can really do so we just ignore it.
    }
   }
   base.Update(gameTime);
  }
  #endregion
  #region Draw

  protected override void Draw(GameTime gameTime)
  {
   GraphicsDevice.Clear(Color.Black);

   if (displayException)
   {
    // The text starts at the title safe area corner so it stays inside the part of the screen a TV
    // is expected to show.
    Vector2 origin = new Vector2(
     GraphicsDevice.Viewport.TitleSafeArea.X,
       GraphicsDevice.Viewport.TitleSafeArea.Y);

    batch.Begin();

    batch.DrawString(font, exception.ToString(), origin, Color.White);

    batch.End();
   }

   base.Draw(gameTime);
  }
  #endregion
 }
}
