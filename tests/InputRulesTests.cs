/*
 * Checks InputState's per-frame reading of pads and its rumble requests. A button, stick or
 * trigger is down while held and is a hit only on the first frame it goes down, so each step sets
 * a pad with Driver.Hold and runs one Tick before reading. Rumble requests are made before a
 * frame, and the pad vibration that frames set is read back from GamePad.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace BalloonCars.Tests
{
    /// <summary>InputState: hit detection over frames, and the rumble requests summed per pad.</summary>
    public class InputRulesTests
    {
        [Fact]
        public void AHitIsTheFrameAButtonGoesDownOrAStickOrTriggerCrossesHalfway()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                InputState input = InputState.instance;
                // Exactly 0.5 on the stick and trigger does not count as down, so the digital
                // reading needs a value above halfway; A held on the first frame is a hit, as it
                // was up before.
                Driver.Hold(PlayerIndex.Three, Buttons.A, leftStickX: 0.5f, rightTrigger: 0.5f);
                game.Tick();
                Assert.True(input.IsPadButtonHit(PlayerIndex.Three, PadButtons.A));
                Assert.False(input.IsPadButtonHit(PlayerIndex.One, PadButtons.A));
                Assert.False(input.IsPadButtonDown(PlayerIndex.Three, PadButtons.LeftStickDigRight));
                Assert.False(input.IsPadButtonDown(PlayerIndex.Three, PadButtons.RightTriggerDig));

                // A still held is down but no longer a hit, while 0.6 crosses halfway on this
                // frame and is a hit for both the stick and the trigger.
                Driver.Hold(PlayerIndex.Three, Buttons.A, leftStickX: 0.6f, rightTrigger: 0.6f);
                game.Tick();
                Assert.False(input.IsPadButtonHit(PlayerIndex.Three, PadButtons.A));
                Assert.True(input.IsPadButtonDown(PlayerIndex.Three, PadButtons.A));
                Assert.True(input.IsPadButtonHit(PlayerIndex.Three, PadButtons.LeftStickDigRight));
                Assert.True(input.IsPadButtonHit(PlayerIndex.Three, PadButtons.RightTriggerDig));

                // At 0.9 both are still past halfway, so they are down but not hit again, and the
                // trigger's analogue value comes back unchanged.
                Driver.Hold(PlayerIndex.Three, Buttons.None, leftStickX: 0.9f, rightTrigger: 0.9f);
                game.Tick();
                Assert.True(input.IsPadButtonUp(PlayerIndex.Three, PadButtons.A));
                Assert.False(input.IsPadButtonHit(PlayerIndex.Three, PadButtons.LeftStickDigRight));
                Assert.False(input.IsPadButtonHit(PlayerIndex.Three, PadButtons.RightTriggerDig));
                Assert.Equal(0.9f, input.GetAnalogueTriggers(PlayerIndex.Three, PadButtons.RightTrigger));
            }
        }

        [Fact]
        public void RumbleRequestsForAHumansPadAddUpUntilEachRunsOutAndAiPadsGetNone()
        {
            using (BalloonCars game = Driver.InLocalMatch())
            {
                // The requests add up per pad: X = 0.6 + 0.7 = 1.3 and Y = 0.1 + 0.2 = 0.3, with
                // no cap at 1, and the AI pad Two gets no vibration at all.
                InputState.instance.SetRumble(PlayerIndex.One, 0.5f, 0.6f, 0.1f);
                InputState.instance.SetRumble(PlayerIndex.One, 0.25f, 0.7f, 0.2f);
                InputState.instance.SetRumble(PlayerIndex.Two, 0.5f, 1f, 1f);
                game.Tick();
                Assert.Equal(1.3f, GamePad.GetVibration(PlayerIndex.One).X, 5);
                Assert.Equal(0.3f, GamePad.GetVibration(PlayerIndex.One).Y, 5);
                Assert.Equal(Vector2.Zero, GamePad.GetVibration(PlayerIndex.Two));

                // After 16 frames, about 0.27 seconds, the 0.25-second request has run out and
                // only the 0.6 remains; after 31 frames the 0.5-second one has too.
                game.Tick(15);
                Assert.Equal(0.6f, GamePad.GetVibration(PlayerIndex.One).X, 5);
                game.Tick(15);
                Assert.Equal(Vector2.Zero, GamePad.GetVibration(PlayerIndex.One));
            }
        }

        [Fact]
        public void RumbleReachesAPadWhoseProfileIsInAnOnlineSession()
        {
            using (BalloonCars game = Driver.NewGame())
            {
                // The full version is set first, as this test then takes pad Two's profile into a
                // hosted online session.
                Guide.SetBought();
                game.SignIn(PlayerIndex.Two);
                RemoteConsole.HostSession(4, "Host").Invite(Gamer.SignedInGamers[PlayerIndex.Two]);
                game.TickUntil(() => game.State() == EGameState.ONLINELOBBY);

                // A single request on the session's pad reaches it unchanged, even though pad Two
                // has no seat in a local match.
                InputState.instance.SetRumble(PlayerIndex.Two, 0.5f, 0.25f, 0.25f);
                game.Tick();
                Assert.Equal(new Vector2(0.25f, 0.25f), GamePad.GetVibration(PlayerIndex.Two));
            }
        }
    }
}
