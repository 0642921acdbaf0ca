/*
 * Shows a user's avatar texture as a sprite and keeps registered instances in a shared static list
 * so avatar changes can be pushed to them. Assigning User runs a forced ReloadAvatar, which picks
 * the user's avatar URL texture or defaultAvatar.png. The static Reload and ReloadAllSelf walk a
 * copy of the list taken under its lock, and instances leave the list on Dispose or finalization.
 */
#nullable enable
using NorlaRix.Game.Models;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Textures;

namespace NorlaRix.Game.UI.Elements
{
	public class DynamicAvatar : Sprite
	{
		private User? _user = null;

		protected TextureStore Store = null!;

		public new User? User
		{
			get => _user;
			set
			{
				_user = value;
				// Passes force so a new assignment reloads even when the URL equals the one
				// already shown.
				ReloadAvatar(value, true);
			}
		}

		public string Url { get; set; }

		public event Action OnChange;

		/// <summary>
		/// The retry loops test attempts &lt;= MaxAttempts, so the default of 3 allows up to four
		/// requests.
		/// </summary>
		public int MaxAttempts { get; set; } = 3;

		public bool Self { get; private set; }
		public DynamicAvatar(User user)
		{
			lock (Instances) Instances.Add(this);

			User = user;
			Self = user.ID == GameBase.Instance.SoltevikClient.SelfID;
		}

		public DynamicAvatar(long userID)
		{
			var at = GameBase.Instance.SoltevikClient.GetUser(userID, 1000);

			at.ContinueWith(async (s) =>
			{
				var u = s.Result;

				if (u != null)
				{
					User = u;
					lock (Instances) Instances.Add(this);
					Self = userID == GameBase.Instance.SoltevikClient.SelfID;
				}
				else
				{
					int attemps = 0;

					while(User == null && attemps <= MaxAttempts)
					{
						var uu = await GameBase.Instance.SoltevikClient.GetUser(userID, 1000);
						User = uu;
						attemps++;
					}

				}
			});
			
		}

		public DynamicAvatar()
		{
			if(GameBase.Instance.SoltevikClient.SelfID != -1)
			{
				Task.Run(async () =>
				{
					int attempts = 0;

					while (User == null && attempts <= MaxAttempts)
					{
						User = await GameBase.Instance.SoltevikClient.GetUser(GameBase.Instance.SoltevikClient.SelfID, 1000);
						attempts++;
					}

					lock (Instances) Instances.Add(this);
				});
			}
			else
			{
				lock (Instances) Instances.Add(this);
			}

			Self = true;
			User = null;
		}

		~DynamicAvatar()
		{
			lock (Instances) Instances.Remove(this);
		}

		[BackgroundDependencyLoader]
		private void Load(TextureStore store)
		{
			Store = store;

			ReloadAvatar(User);
		}

		/// <summary>
		/// Shared across threads; each read or write of it locks on the list itself.
		/// </summary>
		public static List<DynamicAvatar> Instances = new List<DynamicAvatar>();

		private static List<DynamicAvatar> SnapshotInstances()
		{
			lock (Instances) return Instances.ToList();
		}

		public static void ReloadAllSelf(User? u)
		{
			foreach(var avatar in SnapshotInstances())
			{
				if (avatar.Self)
				{
					avatar.User = u;
				}
			}
		}

		public static void Reload(User? u)
		{
			// Not forced, so only instances showing the same user ID with a different URL fetch a
			// new texture; a null u, or an instance with no User, gets defaultAvatar.png instead.
			SnapshotInstances().ForEach(s => s.ReloadAvatar(u));
		}

		public async Task ReloadAvatar(User? u, bool force = false)
		{
			if(u == null && Self)
			{
				Texture = await TaskUtils.LongRun(() => GameBase.Instance.Textures.Get("defaultAvatar.png"));
				return;
			}

			if(User == null)
			{
				Texture = await TaskUtils.LongRun(() => GameBase.Instance.Textures.Get("defaultAvatar.png"));
				return;
			}

			if (u == null)
			{
				Texture = await TaskUtils.LongRun(() => GameBase.Instance.Textures.Get("defaultAvatar.png"));
				return;
			}

			// Parses as ((same ID and new URL) | force) && !IsDisposed. Example: with User ID 5
			// showing URL a, a u with ID 5 and URL b reloads, while a u with ID 7 reloads only
			// when forced.
			if ((u.ID == User.ID && Url != u.AvatarUrl) | force && !IsDisposed)
			{
				Url = u.AvatarUrl!;

				Texture = await TaskUtils.LongRun(() => GameBase.Instance.Textures.Get(Url));

				if (Texture == null)
				{
					Texture = await TaskUtils.LongRun(() => GameBase.Instance.Textures.Get("defaultAvatar.png"));
				}
			}
		}

		protected override void Dispose(bool isDisposing)
		{
   			base.Dispose(isDisposing);
			lock (Instances) Instances.Remove(this);
		}
    }
}
