/*
 * Exercises the S1M1 WaferStageDriver against an ACS SPiiPlus controller reached on the loopback
 * address. Each driver call is checked by reading the controller's own motor states, positions and
 * variables through the shared Controller helpers. Most tests start from Configured, so the VEL
 * and SLPKP arrays hold the MSS values before a test changes anything. Driver axes map onto
 * controller axes as Y to axis 0, Rz to 1, X to 2 and Z to 3. Failures surface as plain Exceptions
 * whose message is a code, and the last test shows that the simulator leaves the controller
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACS.SPiiPlusNET;
using TALTALOR.Common.Equipment;
using TALTALOR.Peripheral.Norlerio.WaferStages.S1M1;
using Xunit;
using static Tests.Controller;
using AcsAxis = ACS.SPiiPlusNET.Axis;
using Axis = TALTALOR.Common.Equipment.Axis;

namespace Tests
{
    public class S1M1Tests
    {
        // MSS and UDV move parameters of the configuration, in axis order Y, Rz, X, Z.
        private static readonly double[] MssVelocity = { 61, 91, 51, 6 };
        private static readonly double[] MssProportional = { 111, 121, 101, 131 };

        /// <summary>
        /// Connects and downloads the configuration, so VEL and SLPKP hold the MSS values and the
        /// axis ranges are in place; tests that need a driver without the configuration construct
        /// one themselves.
        /// </summary>
        private static WaferStageDriver Configured()
        {
            var stage = new WaferStageDriver();
            stage.ConnectServer("127.0.0.1");
            stage.DownloadMC(Ws);
            return stage;
        }

        [Fact]
        public void ControllerCallsBeforeConnectingReachTheCallerWithTheCode()
        {
            var stage = new WaferStageDriver();
            // Calling before ConnectServer fails, and the driver rethrows the controller's
            // ACSException as the inner exception of a plain Exception whose message is the code
            // 0x1.
            var error = Assert.Throws<Exception>(() => stage.AxisEnable(Axis.X));
            Assert.Equal("0x1", error.Message);
            Assert.IsType<ACSException>(error.InnerException);

            stage.ConnectServer("127.0.0.1");
            stage.AxisEnable(Axis.X);
            // Axis.X drives controller axis 2.
            Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState(AcsAxis.ACSC_AXIS_2));
            stage.DisconnectServer();
            // After DisconnectServer, reads fail the same way as before connecting.
            Assert.Equal("0x1", Assert.Throws<Exception>(() => stage.AxisGetVelocity(Axis.X)).Message);
        }

        [Fact]
        public void DownloadMCLoadsRangesAndWritesTheMssParameters()
        {
            var stage = Configured();
            // The arrays are compared on their first four elements only, the Y, Rz, X, Z slots.
            Assert.Equal(MssVelocity, Doubles("VEL").Take(4));
            Assert.Equal(MssProportional, Doubles("SLPKP").Take(4));

            stage.AxisEnable(Axis.X);
            stage.AxisMovePosition(Axis.X, 150);
            Assert.Equal(150, Acs.GetFPosition(AcsAxis.ACSC_AXIS_2));
            // 150 is accepted and 150.5 is rejected with 0x12001, so X's upper bound is 150 and is
            // inclusive; the message is the code as int.ToString gives it, in decimal.
            Assert.Equal((0x12001).ToString(), Assert.Throws<Exception>(() => stage.AxisMovePosition(Axis.X, 150.5)).Message);

            // A branch without the stage's parameters reaches the caller.
            Assert.Throws<NullReferenceException>(() => stage.DownloadMC(Ws.FindBranch("SWAP_wafer")));
        }

        [Fact]
        public void InitializeHomesEveryAxisToZeroUnderTheMssParameters()
        {
            var stage = Configured();
            for (int i = 0; i < 4; i++)
                Place((AcsAxis)i, 5 + i, false);
            // Overwriting VEL with ones lets the last assertion prove that Initialize leaves the
            // MSS velocities in place.
            Write("VEL", new double[] { 1, 1, 1, 1 });

            stage.Initialize();

            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState((AcsAxis)i));
                // Both the reference and the feedback position are checked, so the homing move has
                // finished by the time Initialize returns.
                Assert.Equal(0, Acs.GetRPosition((AcsAxis)i));
                Assert.Equal(0, Acs.GetFPosition((AcsAxis)i));
            }
            Assert.Equal(MssVelocity, Doubles("VEL").Take(4));
        }

        [Fact]
        public void AxisHomeHomesOneAxisAndRestoresTheMssParameters()
        {
            var stage = Configured();
            // Axis 0 is parked at 7 so the test can show that homing Z leaves the other axes where
            // they are.
            Place(AcsAxis.ACSC_AXIS_0, 7, true);
            Place(AcsAxis.ACSC_AXIS_3, -3, false);

            // Axis.ACSC_ZAXIS addresses controller axis 3, the same slot as Axis.Z.
            stage.AxisHome(Axis.ACSC_ZAXIS);

            Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState(AcsAxis.ACSC_AXIS_3));
            Assert.Equal(0, Acs.GetFPosition(AcsAxis.ACSC_AXIS_3));
            Assert.Equal(7, Acs.GetFPosition(AcsAxis.ACSC_AXIS_0));
            Assert.Equal(MssVelocity, Doubles("VEL").Take(4));
        }

        [Fact]
        public void TerminateDisablesTheMotors()
        {
            var stage = Configured();
            for (int i = 0; i < 4; i++)
                stage.AxisEnable((Axis)i);
            stage.Terminate();
            // A motor state of 0 has no flag set, so ACSC_MST_ENABLE is clear on all four axes.
            Assert.All(Enumerable.Range(0, 4), i => Assert.Equal((MotorStates)0, Acs.GetMotorState((AcsAxis)i)));
        }

        [Fact]
        public void GetStatusReportsEachAxisAndNoWafer()
        {
            var stage = Configured();
            Place(AcsAxis.ACSC_AXIS_0, -12.5, false);
            Place(AcsAxis.ACSC_AXIS_2, 33, true);
            stage.AxisSetVelocity(Axis.X, 8);

            WaferStageStatus status = stage.GetStatus();

            // Axis 0 was placed with false and reads disabled, yet its SetPosition still reports
            // -12.5.
            Assert.False(status.AxisSt[0].Enable);
            Assert.Equal(-12.5, status.AxisSt[0].SetPosition);
            Assert.True(status.AxisSt[2].Enable);
            Assert.Equal(33, status.AxisSt[2].SetPosition);
            Assert.Equal(33, status.AxisSt[2].ActualPosition);
            Assert.Equal(8, status.AxisSt[2].Velocity);
            Assert.False(status.WaferOnStage);
            Assert.Equal(0, status.ChuckVacuum);
            // StatusJudge follows the enable state here: X is enabled, while Y, placed with false,
            // is not.
            Assert.True(stage.StatusJudge(Axis.X));
            Assert.False(stage.StatusJudge(Axis.Y));
        }

        [Fact]
        public void Move2PointChecksEveryEntryBeforeAnyAxisMoves()
        {
            var stage = Configured();
            for (int i = 0; i < 4; i++)
                Place((AcsAxis)i, 0, true);
            // Z is disabled while the other axes are enabled, so only the Z entry can fail the
            // first call.
            Acs.Disable(AcsAxis.ACSC_AXIS_3);

            // The X entry comes first and is valid, yet the call fails with the disabled-axis code
            // 0x12003.
            var error = Assert.Throws<Exception>(() => stage.Move2Point(Points((Axis.X, 10), (Axis.Z, 1))));
            Assert.Equal((0x12003).ToString(), error.Message);
            // Y at 151 is out of range and gives 0x12001.
            error = Assert.Throws<Exception>(() => stage.Move2Point(Points((Axis.X, 10), (Axis.Y, 151))));
            Assert.Equal((0x12001).ToString(), error.Message);
            // X is still at 0 after both failures, so no axis moved before the checks.
            Assert.Equal(0, Acs.GetFPosition(AcsAxis.ACSC_AXIS_2));

            stage.Move2Point(Points((Axis.X, 10), (Axis.Y, -20), (Axis.Rz, -90)));
            // Positions are read in controller order 0, 1, 2, which is Y, Rz, X, giving -20, -90,
            // 10.
            Assert.Equal(new double[] { -20, -90, 10 }, Enumerable.Range(0, 3).Select(i => Acs.GetFPosition((AcsAxis)i)));
        }

        [Fact]
        public void SingleAxisMovesCheckEnableAndRange()
        {
            var stage = Configured();
            // Y is placed disabled on axis 0, and both absolute and relative moves reject it with
            // 0x12003.
            Place(AcsAxis.ACSC_AXIS_0, 0, false);
            Assert.Equal((0x12003).ToString(), Assert.Throws<Exception>(() => stage.AxisMovePosition(Axis.Y, 1)).Message);
            Assert.Equal((0x12003).ToString(), Assert.Throws<Exception>(() => stage.AxisMoveRelative(Axis.Y, 1)).Message);

            Place(AcsAxis.ACSC_AXIS_2, 140, true);
            // Relative moves are checked on their end point: 140 + 15 = 155 is out of range, while
            // 140 - 15 = 125 is accepted.
            Assert.Equal((0x12001).ToString(), Assert.Throws<Exception>(() => stage.AxisMoveRelative(Axis.X, 15)).Message);
            stage.AxisMoveRelative(Axis.X, -15);
            Assert.Equal(125, Acs.GetFPosition(AcsAxis.ACSC_AXIS_2));
            stage.AxisMovePosition(Axis.X, -150);
            // The lower bound -150 is accepted and read back as the reference position.
            Assert.Equal(-150, Acs.GetRPosition(AcsAxis.ACSC_AXIS_2));
        }

        [Fact]
        public void EnableVelocityAndPositionsGoThroughTheController()
        {
            var stage = Configured();
            stage.AxisEnable(Axis.Rz);
            Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState(AcsAxis.ACSC_AXIS_1));
            stage.AxisDisable(Axis.Rz);
            // Disabling clears every motor state flag.
            Assert.Equal((MotorStates)0, Acs.GetMotorState(AcsAxis.ACSC_AXIS_1));

            stage.AxisSetVelocity(Axis.Z, 2.5);
            // Axis.Z writes slot 3 of VEL, and AxisGetVelocity reads the same value back.
            Assert.Equal(2.5, Doubles("VEL")[3]);
            Assert.Equal(2.5, stage.AxisGetVelocity(Axis.Z));

            Place(AcsAxis.ACSC_AXIS_1, -45, true);
            // With the axis at -45, both the reference and the feedback position read -45.
            Assert.Equal(-45, stage.AxisReferencePosition(Axis.Rz));
            Assert.Equal(-45, stage.AxisFeedBackPosition(Axis.Rz));
        }

        [Fact]
        public void ReadInputScalesTheAnalogInput()
        {
            var stage = Configured();
            // Channel 0 holds 200 and channel 1 holds 7; ReadInput turns them into 101 and 14, so
            // the two channels are scaled differently.
            Write("ANALOG_INPUT", new[] { 200, 7 });
            Assert.Equal(101, stage.ReadInput((InReg)0));
            Assert.Equal(14, stage.ReadInput((InReg)1));
        }

        [Fact]
        public void WriteOutputSetsAndClearsItsBitOnly()
        {
            var stage = Configured();
            // The high nibble 0xF0 stays set throughout, showing that each call touches only its
            // own bit.
            Write("DIGITAL_OUTPUT", 0xF0);
            stage.WriteOutput(OutReg.ACSC_LASER_OFF, true);
            stage.WriteOutput(OutReg.ACSC_LINEAR_STAGE_UNCLAMP, true);
            Assert.Equal(0xF9, Word("DIGITAL_OUTPUT"));
            stage.WriteOutput(OutReg.ACSC_LASER_OFF, false);
            stage.WriteOutput(OutReg.ACSC_RELEASE_GRIP, true);
            stage.WriteOutput(OutReg.ACSC_Y_AXIS_BRK, true);
            // 0xF9 becomes 0xF7 because bit 3 is cleared and bits 1 and 2 are set. LASER_OFF is
            // therefore bit 3 and LINEAR_STAGE_UNCLAMP bit 0, with RELEASE_GRIP and Y_AXIS_BRK on
            // bits 1 and 2.
            Assert.Equal(0xF7, Word("DIGITAL_OUTPUT"));
        }

        [Fact]
        public void SimulatorGivesItsFixedReadingsAndLeavesTheController()
        {
            // Axis 2 is placed at 3 and disabled before the simulator runs, so the last two
            // assertions can show that none of the simulator's calls reached the controller.
            Place(AcsAxis.ACSC_AXIS_2, 3, false);
            var stage = new WaferStageDriverSim();
            WaferStageDriverInterface asInterface = stage;
            asInterface.ConnectServer("127.0.0.1");
            asInterface.DownloadMC(Ws);
            asInterface.Initialize();
            asInterface.AxisEnable(Axis.X);
            asInterface.AxisSetVelocity(Axis.X, 4);
            asInterface.Move2Point(Points((Axis.X, 10)));
            asInterface.AxisMoveRelative(Axis.X, 1);
            asInterface.ExecuteBuffer(1, 100);
            asInterface.EnableFocusOnTheFly();

            // The simulator returns fixed readings whatever was set or moved before: velocity and
            // reference position 1.5, feedback 0, and input 0 at 2.45.
            Assert.Equal(1.5, asInterface.AxisGetVelocity(Axis.X));
            Assert.Equal(1.5, asInterface.AxisReferencePosition(Axis.X));
            Assert.Equal(0, asInterface.AxisFeedBackPosition(Axis.X));
            Assert.Equal(2.45, stage.ReadInput((InReg)0));
            // GetStatus reports X disabled even after AxisEnable.
            Assert.False(asInterface.GetStatus().AxisSt[2].Enable);
            Assert.Throws<NotImplementedException>(() => asInterface.GetSafeStatus());
            Assert.Equal(3, Acs.GetFPosition(AcsAxis.ACSC_AXIS_2));
            Assert.Equal((MotorStates)0, Acs.GetMotorState(AcsAxis.ACSC_AXIS_2));
        }
    }
}
