/*
 * Drives the S1M1 light tower driver against the shared simulated controller and checks the
 * DIGITAL_OUTPUT2 word after each call. Connected seeds that word before connecting, and Bit reads
 * one signal's bit using the signal's enum value as the bit index. The tests cover connection
 * handling, the alarm and buzzer rules between red, yellow and green, SignalStatus values,
 * ClearAllStatus, single-bit WriteOutput, and the simulator, which leaves the word as it was.
 */
using System;
using ACS.SPiiPlusNET;
using TALTALOR.Common.Equipment;
using TALTALOR.Peripheral.Norlerio.LightTower.S1M1;
using Xunit;
using static Tests.Controller;
using Signal = TALTALOR.Common.Equipment.LightTowerSignal;

namespace Tests
{
    public class LightTowerTests
    {
        /// <summary>
        /// The word is written before ConnectServer, so the asserts see only what the driver
        /// changes from a known pattern.
        /// </summary>
        private static LightTowerDriver Connected(int word = 0)
        {
            Write("DIGITAL_OUTPUT2", word);
            var tower = new LightTowerDriver();
            tower.ConnectServer("127.0.0.1");
            return tower;
        }

        private static bool Bit(Signal signal) => (Word("DIGITAL_OUTPUT2") >> (int)signal & 1) == 1;

        [Fact]
        public void ConnectsAtTheGivenAddressAndCallsBeforeConnectingAreHandled()
        {
            Write("DIGITAL_OUTPUT2", 0);
            var tower = new LightTowerDriver();
            // Before connecting, ChangeSignal is ignored without error and the word stays 0.
            // DisconnectServer and a malformed address both throw ACSException.
            tower.ChangeSignal(Signal.bluesignlamp, true);
            Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            Assert.Throws<ACSException>(() => tower.DisconnectServer());
            Assert.Throws<ACSException>(() => tower.ConnectServer("not-an-address"));

            tower.ConnectServer("127.0.0.2");
            tower.ChangeSignal(Signal.bluesignlamp, true);
            Assert.True(Bit(Signal.bluesignlamp));
            tower.DisconnectServer();
            // After DisconnectServer, ChangeSignal is ignored again, so the blue lamp bit set
            // while connected stays set.
            tower.ChangeSignal(Signal.bluesignlamp, false);
            Assert.True(Bit(Signal.bluesignlamp));
        }

        [Fact]
        public void AlarmsTurnGreenOffAndSoundTheirBuzzerOnce()
        {
            var tower = Connected();
            tower.ChangeSignal(Signal.greensignal, true);
            // Green alone is bit 2.
            Assert.Equal(1 << 2, Word("DIGITAL_OUTPUT2"));

            tower.ChangeSignal(Signal.redsignal, true);
            // Red sets bit 0 together with buzzer bit 4 and turns green off.
            Assert.Equal(1 << 0 | 1 << 4, Word("DIGITAL_OUTPUT2"));
            // A second alarm while one shows sounds no buzzer, and green stays off.
            tower.ChangeSignal(Signal.yellowsignal, true);
            tower.ChangeSignal(Signal.greensignal, true);
            Assert.Equal(1 << 0 | 1 << 1 | 1 << 4, Word("DIGITAL_OUTPUT2"));

            // Clearing red also clears its buzzer bit 4, leaving only yellow.
            tower.ChangeSignal(Signal.redsignal, false);
            Assert.Equal(1 << 1, Word("DIGITAL_OUTPUT2"));
            tower.ChangeSignal(Signal.yellowsignal, false);
            // With no alarm left, green bit 2 shows again.
            Assert.Equal(1 << 2, Word("DIGITAL_OUTPUT2"));

            tower.ChangeSignal(Signal.yellowsignal, true);
            // Yellow on its own sets bit 1 with buzzer bit 5, and the blue lamp is set
            // independently of the alarms.
            Assert.Equal(1 << 1 | 1 << 5, Word("DIGITAL_OUTPUT2"));
            tower.ChangeSignal(Signal.bluesignlamp, true);
            Assert.True(Bit(Signal.bluesignlamp));
        }

        [Fact]
        public void SilencedBuzzerStaysQuietUntilAllowedAgainDuringItsAlarm()
        {
            var tower = Connected();
            // Turning buzzer 1 off before red comes on keeps red's buzzer quiet.
            tower.ChangeSignal(Signal.buluebuzzer1, false);
            tower.ChangeSignal(Signal.redsignal, true);
            Assert.True(Bit(Signal.redsignal));
            Assert.False(Bit(Signal.buluebuzzer1));

            // Allowing buzzer 1 again while red shows sounds it at once.
            tower.ChangeSignal(Signal.buluebuzzer1, true);
            Assert.True(Bit(Signal.buluebuzzer1));
            // Buzzer 2 belongs to the yellow alarm, which is off.
            tower.ChangeSignal(Signal.bluebuzzer2, true);
            Assert.False(Bit(Signal.bluebuzzer2));

            // Silencing it again clears only the buzzer bit, and red stays on.
            tower.ChangeSignal(Signal.buluebuzzer1, false);
            Assert.False(Bit(Signal.buluebuzzer1));
            Assert.True(Bit(Signal.redsignal));
        }

        [Fact]
        public void SignalStatusSetsClearsAndFlashes()
        {
            LightTowerInterface tower = Connected();
            foreach (var (signal, flash) in new[] { (Signal.redsignal, Signal.redsignalFlash), (Signal.yellowsignal, Signal.yellowsignalFlash), (Signal.greensignal, Signal.greensignalFlash), (Signal.bluesignlamp, Signal.bluesignlampFlash) })
            {
                // Through LightTowerInterface with SignalStatus, High sets the bit, Flash adds the
                // flash bit, and Low clears both.
                tower.ChangeSignal(signal, SignalStatus.High);
                Assert.Equal(1 << (int)signal, Word("DIGITAL_OUTPUT2"));
                tower.ChangeSignal(signal, SignalStatus.Flash);
                Assert.Equal(1 << (int)signal | 1 << (int)flash, Word("DIGITAL_OUTPUT2"));
                tower.ChangeSignal(signal, SignalStatus.Low);
                Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            }
            foreach (var buzzer in new[] { Signal.buluebuzzer1, Signal.bluebuzzer2 })
            {
                tower.ChangeSignal(buzzer, SignalStatus.High);
                // Buzzers have no flash bit, so Flash leaves only the buzzer's own bit.
                tower.ChangeSignal(buzzer, SignalStatus.Flash);
                Assert.Equal(1 << (int)buzzer, Word("DIGITAL_OUTPUT2"));
                tower.ChangeSignal(buzzer, SignalStatus.Low);
                Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            }
        }

        [Fact]
        public void ClearAllStatusClearsEveryDefinedSignalButPlcService()
        {
            LightTowerInterface tower = Connected(-1);
            // From all ones, ClearAllStatus clears bits 0 to 9 and keeps the rest.
            tower.ClearAllStatus();
            Assert.Equal(~0x3FF, Word("DIGITAL_OUTPUT2"));
        }

        [Fact]
        public void WriteOutputChangesOneBitAndLogsABitOutOfRange()
        {
            var tower = Connected(0x5);
            // From 0x5, setting bit 1 gives 0x7 and then clearing bit 2 gives 0x3. Bit 32 lies
            // past the 32-bit word and changes nothing.
            tower.WriteOutput(1, 1, true);
            Assert.Equal(0x7, Word("DIGITAL_OUTPUT2"));
            tower.WriteOutput(1, 2, false);
            Assert.Equal(0x3, Word("DIGITAL_OUTPUT2"));
            tower.WriteOutput(1, 32, true);
            Assert.Equal(0x3, Word("DIGITAL_OUTPUT2"));
        }

        [Fact]
        public void TurnSignalOnAndOffSetAndClearTheSignalsBit()
        {
            var tower = Connected();
            foreach (var signal in new[] { Signal.redsignal, Signal.yellowsignal, Signal.buluebuzzer1, Signal.greensignal, Signal.bluesignlamp, Signal.bluebuzzer2 })
            {
                tower.TurnSignalOn(signal);
                Assert.Equal(1 << (int)signal, Word("DIGITAL_OUTPUT2"));
                tower.TurnSignalOff(signal);
                Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            }
        }

        [Fact]
        public void SimulatorAcceptsEveryCallAndChangesNoOutput()
        {
            // The word is seeded with 0x15, and after connecting and every signal and output call
            // the simulator leaves it at 0x15.
            Write("DIGITAL_OUTPUT2", 0x15);
            LightTowerInterface tower = new LightTowerDriverSim();
            tower.ConnectServer("127.0.0.1");
            tower.TurnSignalOn(Signal.greensignal);
            tower.TurnSignalOff(Signal.redsignal);
            tower.ChangeSignal(Signal.yellowsignal, true);
            tower.ChangeSignal(Signal.bluesignlamp, SignalStatus.High);
            tower.WriteOutput(1, 3, true);
            tower.ClearAllStatus();
            tower.DisconnectServer();
            Assert.Equal(0x15, Word("DIGITAL_OUTPUT2"));
        }
    }
}
