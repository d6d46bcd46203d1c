/*
 * Plays a shuffled soundtrack through the XNA MediaPlayer. The constructor loads six songs with
 * their titles and artists, subscribes to MediaStateChanged and turns repeat off. When playback
 * stops while a track is chosen and the current profile's music setting is 0, the handler calls
 * reset and then play to start another random track. play chooses a track only when playing is -1,
 * avoids repeating the previous one, sets the volume and builds the now-playing text. stop clears
 * playing before stopping, so that stop does not start a new track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Collision;
using Innovation;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Xbox360Game1
{
    public class MusicPlayer : DrawableGameComponent
    {
        float scale;
        List<Tunes> ourSongs;
        ContentManager Content;
        Texture2D menuSelect;
        SpriteFont spriteFont;  //normal font on screen
        SpriteBatch spriteBatch;
        string theMeter;

        public MusicPlayer(Game game, SpriteBatch sprite, SpriteFont Font, ContentManager Cont)
            : base(game)
        {
            // Any load failure is swallowed, and every step after the failing one, including the
            // event subscription, is skipped.
            try
            {
                ourSongs = new List<Tunes>();
                ourSongs.Add(new Tunes(Cont.Load<Song>("Audio\\303vs909"),"303vs909", "Marlo Tevin"));
                ourSongs.Add(new Tunes(Cont.Load<Song>("Audio\\Eleven"), "Eleven", "Marlo Tevin"));
                ourSongs.Add(new Tunes(Cont.Load<Song>("Audio\\schvisen"), "schvisen", "Marlo Tevin"));
                ourSongs.Add(new Tunes(Cont.Load<Song>("Audio\\Copper"), "Copper", "Rhys Calder"));
                ourSongs.Add(new Tunes(Cont.Load<Song>("Audio\\Devil Inside"), "Devil Inside", "Quillwave"));
                ourSongs.Add(new Tunes(Cont.Load<Song>("Audio\\Drenched"), "Drenched", "Quillwave"));

                Content = Cont;
                spriteBatch = sprite;
                spriteFont = Font;
                menuSelect = Content.Load<Texture2D>("Textures\\intro");
                scale = 0f;
                MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(MediaPlayer_MediaStateChanged);
                MediaPlayer.IsRepeating = false;
            }
            catch
            {
            }
        }

        public void MediaPlayer_MediaStateChanged(object sender, EventArgs e)
        {
            // A stop made through stop() leaves playing at -1, so it does not pass this test; a
            // track that ends on its own does, and the next one is started.
            if (playing != -1 && MediaPlayer.State == MediaState.Stopped &&
                profile.currentProfile.music == 0)
            {
                reset();
                play();
            }
        }

        public void Draw2(GameTime gameTime)
        {

        }

        public int playing = -1;
        private int oldPlaying = -1;
        Random random = new Random();
        public int theNum = 0;

        public void reset()
        {
            playing = -1;
        }

        public void play()
        {
            try
            {
                if (playing == -1)
                {
                    scale = .01f;
                    MediaPlayer.Stop();
                    // Scales a value in [0, 1) to an index, e.g. with 6 songs and NextDouble 0.7,
                    // (int)4.2 gives 4.
                    playing = (int)(random.NextDouble() * ourSongs.Count);
                    theNum = ourSongs.Count;
                    // When music is not 0 the index stays chosen but nothing plays, so later
                    // play() calls do nothing until reset() sets playing back to -1.
                    if (profile.currentProfile.music == 0)
                    {
                        // A repeat of the last track moves to the next index, wrapping past the
                        // end; e.g. last 5 and pick 5 gives 6, then 0.
                        if (playing == oldPlaying) playing++;
                        if (!(playing < ourSongs.Count)) playing = 0;
                        MediaPlayer.Play(ourSongs[playing].theSong);
                        // Tracks at index 4 and 5 play at full volume, the earlier ones at a
                        // quarter.
                        if (playing > 3) MediaPlayer.Volume = 1;
                        else MediaPlayer.Volume = .25f;
                        theMeter = "Now Playing:   '" + ourSongs[playing].title + "'  -  " + ourSongs[playing].artist;
                        oldPlaying = playing;
                    }
                }
            }
            catch
            {
                // A track that failed to start is not left chosen, so the next play() tries again.
                playing = -1;
            }
        }

        public void pause()
        {
            // Pause and resume each act only from the matching state, so calling them from any
            // other state does nothing.
            if (MediaPlayer.State == MediaState.Playing)
                MediaPlayer.Pause();
        }

        public void resume()
        {
            if (MediaPlayer.State == MediaState.Paused)
                MediaPlayer.Resume();
        }

        public void stop()
        {
            if (!(MediaState.Stopped == MediaPlayer.State))
            {
                playing = -1;
                MediaPlayer.Stop();
            }
        }

        Timer3 open = null;
        private void buttonT_Elapsed(object source, Timer3.ElapsedEventArgs e)
        {
            open.Enabled = false;
        }

        /// <summary>
        /// Pairs a loaded Song with the title and artist used in the now-playing text.
        /// </summary>
        private struct Tunes
        {
            public Song theSong;
            public string title;
            public string artist;
            public Tunes(Song s,string t,string a)
            { 
                theSong = s;
                title = t;
                artist = a;
            }
        }

    }
}
