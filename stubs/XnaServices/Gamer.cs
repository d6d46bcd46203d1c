// Stands in for the gamer types of XNA's Microsoft.Xna.Framework.GamerServices (Gamer, SignedInGamer,
// their collections, profile, privileges, presence and sign-in events). One local, non-guest gamer is
// signed in on PlayerIndex.One, named after the OS user; not signed in to Live, no online privileges.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(
            new List<SignedInGamer> { new SignedInGamer(Environment.UserName, PlayerIndex.One) });

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>
        /// The gamers signed in on this machine; reached as Gamer.SignedInGamers or SignedInGamer.SignedInGamers.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; private set; }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }

        // A local profile: there is no Live service to sign in to.
        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public bool IsGuest
        {
            get { return false; }
        }

        public GamerPrivileges Privileges { get; private set; }

        public GamerPresence Presence { get; private set; }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    public class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers)
            : base(gamers)
        {
        }

        /// <summary>
        /// The gamer signed in on that controller, or null when that controller has none.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                    if (gamer.PlayerIndex == index)
                        return gamer;
                return null;
            }
        }
    }

    public class GamerProfile
    {
        // No picture is kept for an offline profile.
        public Texture2D GamerPicture { get; private set; }
    }

    public class GamerPrivileges
    {
        // Online sessions and purchases need Live; neither is allowed.
        public bool AllowOnlineSessions
        {
            get { return false; }
        }

        public bool AllowPurchaseContent
        {
            get { return false; }
        }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public enum GamerPresenceMode
    {
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}
