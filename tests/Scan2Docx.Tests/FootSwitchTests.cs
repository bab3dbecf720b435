/*
 * Checks that the foot-switch control turns joystick button messages into ButtonDown and ButtonUp
 * events. A subclass passes made-up window messages straight into the control's protected WndProc,
 * and two counters fed by the events are checked after each message.
 */
using System;
using System.Windows.Forms;
using FootSwitch;
using Xunit;

namespace Scan2Docx.Tests
{
    public class FootSwitchTests
    {
        /// <summary>
        /// Hands window messages to the control's own message handling.
        /// </summary>
        private class MessageTarget : BRARERIXFootSwitch
        {
            public void Deliver(int msg)
            {
                // The message carries the control's own handle and zero parameters, so only the
                // message number decides what WndProc does; reading Handle creates the window
                // handle if none exists yet.
                Message m = Message.Create(Handle, msg, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref m);
            }
        }

        [Fact]
        public void ButtonMessagesOfEitherJoystickRaiseButtonEvents()
        {
            using (MessageTarget footSwitch = new MessageTarget())
            {
                int down = 0, up = 0;
                footSwitch.ButtonDown += (s, e) => down++;
                footSwitch.ButtonUp += (s, e) => up++;

                // No pedal is set, yet the messages below still raise events, so raising them does
                // not wait on IsFootSwitchSet.
                Assert.False(footSwitch.IsFootSwitchSet);
                footSwitch.Deliver(Constants.MM_JOY1BUTTONDOWN);
                Assert.Equal(1, down);
                Assert.Equal(0, up);
                footSwitch.Deliver(Constants.MM_JOY1BUTTONUP);
                Assert.Equal(1, up);
                // A pedal at the second joystick index.
                footSwitch.Deliver(Constants.MM_JOY2BUTTONDOWN);
                footSwitch.Deliver(Constants.MM_JOY2BUTTONUP);
                Assert.Equal(2, down);
                Assert.Equal(2, up);
            }
        }
    }
}
