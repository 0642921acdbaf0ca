/*
 * Displays a user's name as text and registers instances in a shared static list so a changed name
 * can be pushed to matching ones. Assigning User calls ReloadUsername, which sets the text only
 * when the given user's ID matches the held User's ID, then schedules OnChange with the new name.
 * Self instances show "Guest" for a null user.
 */
using NorlaRix.Game.Models;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;

namespace NorlaRix.Game.UI.Elements
{
    public class DynamicUsername : SpriteText
    {
        private User _user = null!;

        protected TextureStore Store = null!;

        public new User User
        {
            get => _user;
            set
            {
                _user = value;
                ReloadUsername(value);
            }
        }

        public event Action<string> OnChange;
        public bool Self { get; private set; }

        public DynamicUsername(User user)
        {
            lock (Instances) Instances.Add(this);

            User = user;
            Self = user.ID == GameBase.Instance.SoltevikClient.SelfID;
        }

        public DynamicUsername(long userID)
        {
            lock (Instances) Instances.Add(this);

            Task.Run(async () =>
            {
                var u = await GameBase.Instance.SoltevikClient.GetUser(userID, 1000);

               User = u;
               lock (Instances) Instances.Add(this);
               Self = userID == GameBase.Instance.SoltevikClient.SelfID;
            });
        }

        ~DynamicUsername()
        {
            lock (Instances) Instances.Remove(this);
        }

        public DynamicUsername()
        {
            lock (Instances) Instances.Add(this);

            // Assigning null through the setter reaches the Self check and shows Guest.
            Self = true;
            User = null!;
        }

        [BackgroundDependencyLoader]
        private void Load(TextureStore store)
        {
            ReloadUsername(User);
        }

        protected static List<DynamicUsername> Instances = new List<DynamicUsername>();


        public static void ReloadAllSelf(User u)
        {
            // The lock stays held while each setter runs its ReloadUsername.
            lock (Instances)
            {
                foreach (var username in Instances)
                {
                    if (username.Self)
                    {
                        username.User = u;
                    }
                }
            }
        }

        public static void Reload(User u)
        {
            List<DynamicUsername> snapshot;
            lock (Instances) snapshot = Instances.ToList();
            // Calls run outside the lock on a copy. Example: an instance holding user ID 5 shown
            // as "a" becomes "b" for a u with ID 5 and name b, while one holding ID 7 keeps its
            // text.
            snapshot.ForEach(s => s.ReloadUsername(u));
        }

        public async Task ReloadUsername(User u)
        {
            if (u == null && Self)
            {
                Text = "Guest";

                return;
            }

            if(u == null) return;

            if (User == null) return;

            if(u.ID == User.ID)
            {
                Text = u.Username;

                // Deferred through Schedule so subscribers are called from the drawable's own
                // update loop rather than the calling thread.
                Schedule(() =>
                {
                    OnChange?.Invoke(u.Username);
                });
            }

            
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            // RemoveAll drops every entry for this instance, since the userID constructor can
            // register it twice.
            lock (Instances) Instances.RemoveAll(i => i == this);
        }
    }
}
