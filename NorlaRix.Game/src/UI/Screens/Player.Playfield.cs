/*
 * Builds the playfield for a level and animates the two framing lines around it. LoadElements
 * sorts the level's hit objects and applies the active mods. It derives the long-note tick spacing
 * from the first BPM. It then creates a short- or long-note drawable per hit object in the upper
 * or lower lane and sums the scoring opportunities. Notes that share a start time are marked as
 * doubles or jumps in deferred calls. The Show/Hide line methods tween a temporary bindable and
 * redraw a polyline on each value change, with _leftFrameOperated and _rightFrameOperated gating
 * the redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorlaRix.Common.Beatmaps.Enums.Notes;
using NorlaRix.Common.Beatmaps.Migrations._1;
using NorlaRix.Common.Constants;
using NorlaRix.Common.Enums;
using NorlaRix.Game.Enums;
using NorlaRix.Game.Managers;
using NorlaRix.Game.Models;
using NorlaRix.Game.UI.Elements.Editor.Compose.Components;
using NorlaRix.Game.UI.Elements.Gameplay;
using NorlaRix.Game.Utils;
using osu.Framework.Allocation;
using osu.Framework.Audio.Sample;
using osu.Framework.Audio.Track;
using osu.Framework.Bindables;
using osu.Framework.Extensions.IEnumerableExtensions;
using osu.Framework.Graphics;
using osu.Framework.Graphics.Containers;
using osu.Framework.Graphics.Lines;
using osu.Framework.Graphics.Shapes;
using osu.Framework.Graphics.Sprites;
using osu.Framework.Graphics.Transforms;
using osu.Framework.Input.Events;
using osu.Framework.Localisation;
using osu.Framework.Logging;
using osu.Framework.Screens;
using osuTK;
using osuTK.Graphics;
using osuTK.Input;

namespace NorlaRix.Game.UI.Screens
{
	public partial class Player : Screen
	{
		#region Paths

		#region Left Line

		/// <summary>
		/// Runs in two phases that together last `time`: a diagonal from the top point to (390, 0)
		/// over 75%, then a horizontal tail to (570, 0) over 25% while the left HUD fades in.
		/// </summary>
		protected void ShowLeftLine(double time)
		{
			Bindable<Vector2> center = new Bindable<Vector2>(new Vector2(-10, -400));

			center.ValueChanged += s =>
			{
				// Once the flag is set, later values are ignored until something clears it;
				// HideLeftLine clears it when it finishes.
				if (_leftFrameOperated)
					return;

				_leftFrameOperated = true;

				LeftLine.Vertices = new[] { new Vector2(-10, -400), s.NewValue };
			};

			LeftLine.ClearVertices();
			// Then().Schedule makes the tail phase start only after the diagonal tween completes.
			this.TransformBindableTo(center, new Vector2(390, 0), time * .75, Easing.In).Then().Schedule(() =>
			{
				LeftContainer.FadeIn(time * .25);
				Accuracy.FadeIn(time * .25);
				AccuracyInd.FadeIn(time * .25);

				Bindable<Vector2> ssCenter = new Bindable<Vector2>(new Vector2(390, 0));

				ssCenter.ValueChanged += s =>
				{
					LeftLine.Vertices = new[] { new Vector2(-10, -400), new Vector2(390, 0), s.NewValue };
				};

				this.TransformBindableTo(ssCenter, new Vector2(570, 0), time * .25, Easing.Out);
			});
		}

		/// <summary>
		/// Reverses only the tail phase, pulling the end point from (570, 0) back to the corner at
		/// (390, 0) while the left HUD fades out.
		/// </summary>
		protected void HideLeftLine(double time)
		{
			Bindable<Vector2> ssCenter = new Bindable<Vector2>(new Vector2(570, 0));

			Accuracy.FadeOut(time * .25);
			AccuracyInd.FadeOut(time * .25);
			LeftContainer.FadeOut(time * .25);

			ssCenter.ValueChanged += s =>
			{
				LeftLine.Vertices = new[] { new Vector2(-10, -400), new Vector2(390, 0), s.NewValue };
			};

			this.TransformBindableTo(ssCenter, new Vector2(390, 0), time * .25, Easing.Out).Then().Schedule(() =>
			{
				_leftFrameOperated = false;
				// After the retraction both lines are reassigned their full three-point shapes,
				// the right one mirrored on x.
				RightLine.Vertices = new[] {
					new Vector2(10, -400),
					new Vector2(-390, 0),
					new Vector2(-570, 0)
				};
				LeftLine.Vertices = new[] {
					new Vector2(-10, -400),
					new Vector2(390, 0),
					new Vector2(570, 0)
				};
			});
		}

		#endregion

		#region Right Line

		/// <summary>
		/// Mirror of ShowLeftLine with negated x, ending at (-570, 0) and fading in the score
		/// display.
		/// </summary>
		protected void ShowRightLine(double time)
		{
			Bindable<Vector2> center = new Bindable<Vector2>(new Vector2(10, -400));

			center.ValueChanged += s =>
			{
				if (_rightFrameOperated)
					return;

				_rightFrameOperated = true;

				RightLine.Vertices = new[] { new Vector2(10, -400), s.NewValue };
			};

			this.TransformBindableTo(center, new Vector2(-390, 0), time * .75, Easing.In).Then().Schedule(() =>
			{
				ScoreInd.FadeIn(time * .25);
				ScoreLabel.FadeIn(time * .25);
				RightContainer.FadeIn(time * .25);

				Bindable<Vector2> ssCenter = new Bindable<Vector2>(new Vector2(-390, 0));

				ssCenter.ValueChanged += s =>
				{
					// Like the diagonal, this tail redraws at most once a frame: the right flag is
					// cleared at the start of every Update.
					if (_rightFrameOperated)
						return;

					_rightFrameOperated = true;

					RightLine.Vertices = new[] { new Vector2(10, -400), new Vector2(-390, 0), s.NewValue };
				};

				this.TransformBindableTo(ssCenter, new Vector2(-570, 0), time * .25, Easing.Out);
			});
		}

		/// <summary>
		/// Retracts the right tail to (-390, 0) and clears the right flag once the tween completes.
		/// </summary>
		protected void HideRightLine(double time)
		{
			Bindable<Vector2> ssCenter = new Bindable<Vector2>(new Vector2(-570, 0));

			ScoreInd.FadeOut(time * .25);
			ScoreLabel.FadeOut(time * .25);
			RightContainer.FadeOut(time * .25);

			ssCenter.ValueChanged += s =>
			{
				RightLine.Vertices = new[] { new Vector2(10, -400), new Vector2(-390, 0), s.NewValue };
			};

			this.TransformBindableTo(ssCenter, new Vector2(-390, 0), time * .25, Easing.Out).Then().Schedule(() =>
			{
				_rightFrameOperated = false;
			});
		}
		#endregion

		/// <summary>
		/// LinesShown makes repeated calls no-ops until HideLines runs, so the tweens never stack.
		/// </summary>
		protected void ShowLines(double time)
		{
			if (LinesShown)
				return;

			LinesShown = true;

			ShowLeftLine(time);
			ShowRightLine(time);
		}

		protected void HideLines(double time)
		{
			if (!LinesShown)
				return;

			LinesShown = false;

			HideRightLine(time);
			HideLeftLine(time);
		}

		#endregion

		/// <summary>
		/// Level-independent setup such as the loading text runs before any early exit below.
		/// </summary>
		protected void LoadElements()
		{
			_loadingText.Text = Localisation.Strings.Screens.PlayerStrings.LoadingLevel;

			CanPause = true;
			var elements = new List<HitObject>();
			Level.HitObjects.OrderBy(hitObject => hitObject.StartTime).ToArray().ForEach(hitObject =>
			{
				elements.Add(hitObject);
			});

			// With no BPM changes the beat defaults to 60 BPM, so baseSubDiv is 1000 ms.
			var bpm = Level.GetBPMChanges().FirstOrDefault()?.BPM ?? 60;
			var baseSubDiv = 60000.0 / bpm; // Điểm chia ban đầu (ms)

			double naturalBpm = bpm;
			int divider = 1;
			// Example: 240 BPM doubles the divider once to 2, leaving naturalBpm at 120, which
			// ends the loop.
			while (naturalBpm > 200)
			{
				divider *= 2;
				naturalBpm /= divider;
			}

			var dist = MathUtils.CalculateDominantSpacing(elements.Select(s => s.StartTime));
			// The candidate denominators passed are 1, 2, 4 and 6.
			var SubdivisionDen = MathUtils.FindClosestSubdivision(baseSubDiv, dist, new[] { 1, 2, 4, 6 });

			// Only denominators above 1 are scaled down, using integer division. At 240 BPM with a
			// result of 4, the divider 2 gives 2, so _animLength = 250 / 2 = 125 ms. With 6 and a
			// divider of 4 it gives 1, and Math.Max keeps it at least 1.
			if (SubdivisionDen > 1)
				SubdivisionDen = Math.Max(1, SubdivisionDen / divider);

			_animLength = baseSubDiv / SubdivisionDen;

			NoMiss = (ActiveMods & Mods.NoMiss) != 0;

			IsCinematic = (ActiveMods & Mods.Cinematic) != 0;

			if (!Testing)
			{
				// Mirror turns Left into Right and any other direction into Left.
				if ((ActiveMods & Mods.Mirror) != 0)
				{
					foreach (var e in elements)
					{
						e.Direction = e.Direction == NoteDirection.Left ? NoteDirection.Right : NoteDirection.Left;
					}
				}

				MapSpeed.Value = ModManager.GetMapSpeed(ActiveMods);
			}

			// Each long note counts two combo, one per end, and each short note counts one. This
			// total includes notes later skipped in testing.
			Ruleset.MaxCombo = elements.Sum(s => s.Type == NoteType.LongNote ? 2 : 1);

			if (Testing && AudioManager.IsRunning)
				AudioManager.Pause();

			// An empty map exits before any drawable is created or any tick length is used.
			if (elements.Count == 0)
			{
				Overlays.ShowMessage(Localisation.Strings.Screens.PlayerStrings.EmptyMap, Colour4.Red, 5000, source: NotificationSource.System, storeNotif: true);
				_loadingContainer.Expire();
				this.Exit();

				return;
			}

			SubdivisionLength = baseSubDiv / SubdivisionDen;
			Logger.Log($"Closest SubDivision for tick rating is 1/{SubdivisionDen} on {Level.File}");

			_totalOpportunities = 0;

			foreach (var note in elements)
			{
				// When testing from a position mid-track, notes at or before the current audio
				// time are left out.
				if (Testing && note.StartTime <= AudioManager.AudioTime)
					continue;

				if (note.Type == NoteType.ShortNote)
				{
					_totalOpportunities++;

					if (note.Position == NotePosition.Bottom)
					{
						var sn = new ShortNote(note)
						{
							MusicClock = ElementsClock
						};

						LowerStruct.Add(sn);

						LowerElements.Add(sn);
					}
					else
					{
						var sn = new ShortNote(note)
						{
							MusicClock = ElementsClock
						};

						UpperStruct.Add(sn);

						UpperElements.Add(sn);
					}
				}
				else
				{
					// Example: a 500 ms note with 125 ms ticks rounds to 4. Its length is within
					// 20 ms of 4 × 125, so the last tick would land on the tail and is dropped,
					// leaving 3. The note then adds 2 + 3 = 5 opportunities, one each for head and
					// tail.
					var totalTicks = (int)Math.Round(note.Length / SubdivisionLength);

					if (Math.Abs(note.Length - (SubdivisionLength * totalTicks)) < 20.0)
						totalTicks--;

					_totalOpportunities += (2 + totalTicks);

					if (note.Position == NotePosition.Bottom)
					{
						var ln = new LongNote(note)
						{
							MusicClock = ElementsClock,
							TotalTicks = totalTicks
						};

						LowerStruct.Add(ln);
						LowerElements.Add(ln);
					}
					else
					{
						var ln = new LongNote(note)
						{
							MusicClock = ElementsClock,
							TotalTicks = totalTicks
						};

						UpperStruct.Add(ln);

						UpperElements.Add(ln);
					}
				}

				var simultaneousCount = elements.Count(s => s.StartTime == note.StartTime);

				if (simultaneousCount >= 2)
				{
					var sideCount = elements.Count(s => s.StartTime == note.StartTime && s.Position == note.Position);

					// Deferred so it runs after this loop has added every note with the same start
					// time to the lane lists that DoubleNotePassed searches.
					Schedule(() => DoubleNotePassed(ref sideCount, note.StartTime));
				}
			}

			Ruleset.TotalOpportunities = _totalOpportunities;

			// Play needs both lanes populated. When a test began past time 0, the lists and note
			// drawables are cleared, the track rewinds and loading restarts, so no notes are
			// skipped.
			if (UpperElements.Count == 0 || LowerElements.Count == 0)
			{
				if (Testing)
				{
					if (AudioManager.AudioTime == 0)
					{
						Overlays.ShowAlert(Localisation.Strings.Screens.PlayerStrings.TestNoElements, 5000);
					}
					else
					{
						UpperElements.Clear();
						LowerElements.Clear();

						LowerStruct.RemoveAll(s => s is INote, true);
						UpperStruct.RemoveAll(s => s is INote, true);

						AudioManager.CurrentTrack.Seek(0);

						LoadElements();

						return;
					}
				}
				else
				{
					Overlays.ShowMessage(Localisation.Strings.Screens.PlayerStrings.NoElements, Colour4.Red, 5000, source: NotificationSource.System, storeNotif: true);
				}

				_loadingContainer.Expire();
				this.Exit();

				return;
			}

			// Ends 1000 ms after the later end of each lane's last-listed note. Minutes and
			// seconds are formatted separately, so 185000 ms shows 03:05.
			SongEnd = Math.Max(LowerElements.Last().Offset + LowerElements.Last().Length, UpperElements.Last().Offset + UpperElements.Last().Length) + 1000;

			TimeSpan ts = TimeSpan.FromMilliseconds(SongEnd);
			Length.Text = $"{ts.Minutes:D2}:{ts.Seconds:D2}";

			Health = 0;

			// Presence is updated on a background task without awaiting it.
			_ = Task.Run(() => OnlineClient.SetPresence());
		}

		/// <summary>
		/// Marks the notes starting at startTime as double notes; on a lane side holding sideCount
		/// of them, two or more also mark a jump.
		/// </summary>
		private void DoubleNotePassed(ref int sideCount, int startTime)
		{
			var notes = UpperElements.Concat(LowerElements).Where(n => n.Offset == startTime).ToList();

			foreach (var n in notes)
			{
				n.SetDouble();

				// A jump needs at least two notes on this side and exactly sideCount notes on that
				// side among those at startTime.
				if (sideCount >= 2 && notes.Count(s => s.NotePosition == n.NotePosition) == sideCount)
					n.SetJump();
			}
		}
	}
}
