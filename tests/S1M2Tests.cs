/*
 * Exercises the S1M2 WaferStageDriver against the ACS controller on the loopback address, checking
 * each call through the controller's own variables, motor states and positions. Inputs fakes the
 * gripper and sensor boards and the three analog readings, so status tests can drive the sensor
 * decoding, the vacuum limits and the wafer flags directly. Unlike S1M1, most range and enable
 * failures raise DeviceException with a numeric code, and Rz feedback is reported normalised into
 * (-360, 0]. PlayGripper runs beside the gripper test and answers the driver's output bits on the
 * sensor word. The last two tests cover WaferStageDriverSim, which needs no connection and tracks
 * its axes and wafer flags itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ACS.SPiiPlusNET;
using TALTALOR.Common.Base;
using TALTALOR.Common.Equipment;
using TALTALOR.Peripheral.Norlerio.WaferStages.S1M2;
using Xunit;
using static Tests.Controller;
using AcsAxis = ACS.SPiiPlusNET.Axis;
using Axis = TALTALOR.Common.Equipment.Axis;
using Signal = TALTALOR.Common.Equipment.LightTowerSignal;

namespace Tests
{
    public class S1M2Tests
    {
        // Controller axes of the S1M2 stage.
        private const AcsAxis Y = AcsAxis.ACSC_AXIS_0, Rz = AcsAxis.ACSC_AXIS_1, X = AcsAxis.ACSC_AXIS_2, Z = AcsAxis.ACSC_AXIS_3;
        /// <summary>
        /// Words the gripper board reports on DIGITAL_INPUT 0; GripperClose reads true for Closed
        /// and false for Open, and PlayGripper writes one or the other.
        /// </summary>
        private const int Open = 0x5A, Closed = 0xA5;

        /// <summary>
        /// Connected, with the configuration downloaded and the common-mode parameters written.
        /// </summary>
        private static WaferStageDriver Configured()
        {
            var stage = new WaferStageDriver();
            stage.ConnectServer("127.0.0.1");
            stage.DownloadMC(Ws);
            return stage;
        }

        /// <summary>Gripper board, sensor board, raw chuck vacuum, factory vacuum and pressure (ANALOG_INPUT 0..2).</summary>
        private static void Inputs(int gripper = Open, int sensors = 0, int vacuum = 0, int factoryVacuum = 232, int pressure = 412)
        {
            Write("DIGITAL_INPUT", new[] { gripper, sensors });
            Write("ANALOG_INPUT", new[] { vacuum, factoryVacuum, pressure });
        }

        [Fact]
        public void ControllerCallsBeforeConnectingReachTheCallerWithTheCode()
        {
            var stage = new WaferStageDriver();
            var error = Assert.Throws<Exception>(() => stage.AxisEnable(Axis.X));
            Assert.Equal("0x1", error.Message);
            Assert.IsType<ACSException>(error.InnerException);

            stage.ConnectServer("127.0.0.1");
            stage.AxisEnable(Axis.X);
            Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState(X));
            stage.DisconnectServer();
            Assert.Equal("0x1", Assert.Throws<Exception>(() => stage.AxisGetVelocity(Axis.X)).Message);
        }

        [Fact]
        public void DownloadMCAndSetMoveModeWriteOneArrayPerName()
        {
            var stage = Configured();
            // Common mode, in axis order Y, Rz, X, Z.
            Assert.Equal(new double[] { 68, 98, 58, 13 }, Doubles("VEL").Take(4));
            Assert.Equal(new double[] { 118, 128, 108, 138 }, Doubles("SLPKP").Take(4));

            Place(Z, 0);
            // Z's lower bound is -10: -10.5 is refused with WAFER_STAGE_POSITION_OUT_OF_RANGE, and
            // -10 itself is accepted.
            var error = Assert.Throws<DeviceException>(() => stage.AxisMovePosition(Axis.Z, -10.5));
            Assert.Equal((int)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE, error.Code);
            stage.AxisMovePosition(Axis.Z, -10);

            double r = 0, rz = 0;
            // CalcStartPositionOffSet with 4 and 30 supplies the values that StressHighSensitivity
            // puts into the Y and Rz velocity slots, as the next assertion shows; X and Z get 56
            // and 11.
            stage.CalcStartPositionOffSet(4, 30, ref r, ref rz);
            stage.SetMoveMode(MoveMode.StressHighSensitivity);
            Assert.Equal(new double[] { 4, 30, 56, 11 }, Doubles("VEL").Take(4));
            stage.SetMoveMode(MoveMode.Transport);
            // Each SetMoveMode writes a full set, so Transport replaces all four stress values.
            Assert.Equal(new double[] { 63, 93, 53, 8 }, Doubles("VEL").Take(4));
        }

        [Fact]
        public void InitializeLoadsTheConfigurationAndKeepsTheVacuumOpenOnlyWithAWafer()
        {
            var stage = new WaferStageDriver();
            stage.ConnectServer("127.0.0.1");
            // There is no DownloadMC here: VEL is filled with ones and DIGITAL_OUTPUT is cleared,
            // so the 98 in slot 1 proves that Initialize loads the configuration itself.
            Write("VEL", new double[] { 1, 1, 1, 1, 1, 1 });
            Write("DIGITAL_OUTPUT", 0);
            Inputs(vacuum: 1300);
            stage.Initialize();
            Assert.Equal(98, Doubles("VEL")[1]);
            // With 1300 on the vacuum input, only bit 14 of DIGITAL_OUTPUT ends up set.
            Assert.Equal(1 << 14, Word("DIGITAL_OUTPUT"));

            Inputs(vacuum: 0);
            stage.Initialize();
            // With no vacuum, a second Initialize clears bit 14 again.
            Assert.Equal(0, Word("DIGITAL_OUTPUT"));
        }

        [Fact]
        public void TerminateDisablesTheMotors()
        {
            var stage = Configured();
            for (int i = 0; i < 4; i++)
                stage.AxisEnable((Axis)i);
            stage.Terminate();
            // All four axes end with no motor state flag.
            Assert.All(new[] { Y, Rz, X, Z }, a => Assert.Equal((MotorStates)0, Acs.GetMotorState(a)));
        }

        [Fact]
        public void SafeStatusConvertsTheSensors()
        {
            var stage = Configured();
            // In the sensor word, 0x4 and 0x8 are the left and right fans, 0x10 and 0x20 the left
            // and right doors, and 0x2 and 0x1 the load and unload positions.
            Inputs(gripper: Closed, sensors: 0x4 | 0x10 | 0x1000 | 0x4000 | 0x2, vacuum: 232, factoryVacuum: 76, pressure: 429);
            WaferStageStatus status = stage.GetSafeStatus();
            // RobotExist and PCWLeak read false here, with 0x1000 and 0x4000 set, and true in the
            // next case, where neither bit is set.
            Assert.Equal("True False True False False False", $"{status.LeftFan} {status.RightFan} {status.LeftDoorOpen} {status.RightDoorOpen} {status.RobotExist} {status.PCWLeak}");
            // The raw analog readings 232, 76 and 429 come out as 10, 20 and 2 for chuck vacuum,
            // factory vacuum and pressure.
            Assert.Equal(10, status.ChuckVacuum, 6);
            Assert.Equal(20, status.FactoryVacuum, 6);
            Assert.Equal(2, status.FactoryPressure, 6);
            Assert.Equal("True True False", $"{status.GripperClose} {status.WaferLoadPosExist} {status.WaferUnLoadPosExist}");

            Inputs(gripper: Closed, sensors: 0x8 | 0x20 | 0x1);
            status = stage.GetSafeStatus();
            Assert.Equal("False True False True True True", $"{status.LeftFan} {status.RightFan} {status.LeftDoorOpen} {status.RightDoorOpen} {status.RobotExist} {status.PCWLeak}");
            Assert.Equal("True False True", $"{status.GripperClose} {status.WaferLoadPosExist} {status.WaferUnLoadPosExist}");

            // With the gripper open, the load and unload flags stay false although 0x1 and 0x2 are
            // set, so both flags need a closed gripper.
            Inputs(gripper: Open, sensors: 0xC | 0x3);
            status = stage.GetSafeStatus();
            Assert.Equal("True True False False False", $"{status.LeftFan} {status.RightFan} {status.GripperClose} {status.WaferLoadPosExist} {status.WaferUnLoadPosExist}");
        }

        [Fact]
        public void StatusWithoutMoveAddsTheAxesAndTheWafer()
        {
            var stage = Configured();
            // 0x20 gives RightDoorOpen, and the vacuum reading 1300 gives WaferOnStage.
            Inputs(sensors: 0x20, vacuum: 1300);
            Place(X, 12);
            Place(Y, -4, false);
            stage.AxisSetVelocity(Axis.X, 6);
            WaferStageStatus status = stage.GetWaferStatusWithoutMove();
            Assert.True(status.WaferOnStage);
            Assert.True(status.RightDoorOpen);
            Assert.True(status.AxisSt[2].Enable);
            Assert.Equal(12, status.AxisSt[2].ActualPosition);
            Assert.Equal(6, status.AxisSt[2].Velocity);
            Assert.False(status.AxisSt[0].Enable);
            Assert.Equal(-4, status.AxisSt[0].SetPosition);
        }

        [Fact]
        public void GetStatusLowersZFromTheLoadWindowAndBringsItBack()
        {
            var stage = Configured();
            Inputs(gripper: Closed, sensors: 0x2, vacuum: 0);
            Place(Z, 4);
            WaferStageStatus status = stage.GetStatus();
            Assert.True(status.WaferLoadPosExist);
            Assert.False(status.WaferOnStage);
            // Z is back at its starting 4 after the call.
            Assert.Equal(4, Acs.GetFPosition(Z));

            // A disabled Z shows that the move is tried inside the window only.
            Place(Z, 4, false);
            Assert.Equal((int)ErrorCode.PARAMETER_INVALID, Assert.Throws<DeviceException>(() => stage.GetStatus()).Code);
            // At 8 Z lies outside the window, so the disabled axis causes no error.
            Place(Z, 8, false);
            Assert.True(stage.GetStatus().WaferLoadPosExist);
        }

        [Fact]
        public void ExchangeStatusJudgesTheVacuumForEachStep()
        {
            var stage = Configured();
            Inputs(sensors: 0x10, vacuum: 1300);
            foreach (var step in new[] { ExchangeStatus.Prepare, ExchangeStatus.WaferLoad, ExchangeStatus.WaferUnload })
                Assert.True(stage.GetWaferExchangeStatus(step).LeftDoorOpen);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.WaferLoadId).WaferOnStage);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.WaferDeviceUnload).WaferOnStage);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.WaferDeviceLoad).WaferOnStage);

            // 1000 is below the open limit (1200) but above the close limit (500).
            Inputs(vacuum: 1000);
            // At 1000, WaferLoadId and WaferDeviceLoad judge by the open limit and see no wafer,
            // while WaferDeviceUnload judges by the close limit and still sees one.
            Assert.False(stage.GetWaferExchangeStatus(ExchangeStatus.WaferLoadId).WaferOnStage);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.WaferDeviceUnload).WaferOnStage);
            Assert.False(stage.GetWaferExchangeStatus(ExchangeStatus.WaferDeviceLoad).WaferOnStage);
            Inputs(vacuum: 400);
            // Below the close limit, WaferDeviceUnload reports no wafer as well.
            Assert.False(stage.GetWaferExchangeStatus(ExchangeStatus.WaferDeviceUnload).WaferOnStage);
        }

        [Fact]
        public void Move2PointChecksEachAxisAndTurnsRzTheShortWay()
        {
            var stage = Configured();
            Place(X, 0, false);
            Place(Y, 0);
            Place(Z, 0);
            Place(Rz, -350);
            // Failures found by the driver carry the ErrorCode name as message and its number as
            // Code: 16008 for the disabled X, 16033 for Y at 151.
            var error = Assert.Throws<DeviceException>(() => stage.Move2Point(Points((Axis.X, 5))));
            Assert.Equal((ErrorCode.PARAMETER_INVALID.ToString(), 16008), (error.Message, error.Code));
            error = Assert.Throws<DeviceException>(() => stage.Move2Point(Points((Axis.Y, 151))));
            Assert.Equal((ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE.ToString(), 16033), (error.Message, error.Code));
            // Rz at 10 fails as a plain Exception carrying 0x12001 rather than as a
            // DeviceException.
            Assert.Equal((0x12001).ToString(), Assert.Throws<Exception>(() => stage.Move2Point(Points((Axis.Rz, 10)))).Message);

            // From -350, the target -10 is 20 degrees away across the -360/0 seam and 340 degrees
            // away directly; Rz ends at -10 to nine decimals.
            stage.Move2Point(Points((Axis.Y, 20), (Axis.Z, -2), (Axis.Rz, -10)));
            Assert.Equal(20, Acs.GetFPosition(Y));
            Assert.Equal(-2, Acs.GetFPosition(Z));
            Assert.Equal(-10, Acs.GetFPosition(Rz), 9);
        }

        [Fact]
        public void SingleAxisAndStressMovesCheckEnableAndRange()
        {
            var stage = Configured();
            Place(X, 0);
            Place(Z, 0);
            Place(Rz, -100);
            stage.AxisMovePosition(Axis.X, 20);
            stage.AxisMoveRelative(Axis.Z, 1.5);
            Assert.Equal(new[] { 20, 1.5 }, new[] { Acs.GetFPosition(X), Acs.GetFPosition(Z) });
            // X is at 20 after the first move, so +131 would reach 151 and is refused with 16033.
            Assert.Equal(16033, Assert.Throws<DeviceException>(() => stage.AxisMoveRelative(Axis.X, 131)).Code);

            // A relative Rz move past 0 is checked and ends normalised into (-360, 0].
            stage.AxisMoveRelative(Axis.Rz, 130);
            // -100 + 130 = 30 lies outside (-360, 0] and is reported as 30 - 360 = -330.
            Assert.Equal(-330, Acs.GetFPosition(Rz), 9);
            stage.AxisMovePosition(Axis.Rz, -20);
            Assert.Equal(-20, Acs.GetFPosition(Rz), 9);

            // Move2Point4Stress moves X and Z together while both are enabled.
            stage.Move2Point4Stress(Points((Axis.X, 5), (Axis.Z, 2)));
            Assert.Equal(new[] { 5, 2.0 }, new[] { Acs.GetFPosition(X), Acs.GetFPosition(Z) });
            Acs.Disable(Z);
            Assert.Equal(16008, Assert.Throws<DeviceException>(() => stage.AxisMoveRelative(Axis.Z, 1)).Code);
            // With Z disabled the whole stress move fails with 16008, even though a valid X entry
            // comes first.
            Assert.Equal(16008, Assert.Throws<DeviceException>(() => stage.Move2Point4Stress(Points((Axis.X, 6), (Axis.Z, 3)))).Code);
        }

        [Fact]
        public void EnableVelocityAndPositionsGoThroughTheController()
        {
            var stage = Configured();
            stage.AxisEnable(Axis.Z);
            Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState(Z));
            stage.AxisDisable(Axis.Z);
            Assert.Equal((MotorStates)0, Acs.GetMotorState(Z));
            stage.AxisSetVelocity(Axis.X, 9);
            Assert.Equal(9, Doubles("VEL")[2]);
            Assert.Equal(9, stage.AxisGetVelocity(Axis.X));

            Place(Rz, 30);
            Assert.Equal(30, stage.AxisReferencePosition(Axis.Rz));
            // With Rz at 30, the reference position is returned as placed, while the feedback
            // position is normalised to 30 - 360 = -330.
            Assert.Equal(-330, stage.AxisFeedBackPosition(Axis.Rz));
        }

        [Fact]
        public void InputsAndOutputsReadAndKeepTheOtherBits()
        {
            var stage = Configured();
            Inputs(sensors: 0x30, pressure: 412);
            // ReadInput(2) returns the pressure input 412 unconverted, unlike the status
            // conversion of the same channel.
            Assert.Equal(412, stage.ReadInput(2));
            Assert.Equal(0x30, stage.ReadDigitalInput(1));
            // 0x30 has bit 4 set and bit 3 clear.
            Assert.Equal(1, stage.ReadDigitalInput(1, 4));
            Assert.Equal(0, stage.ReadDigitalInput(1, 3));

            Write("DIGITAL_OUTPUT", 0x2001);
            stage.WriteOutput(0, 3, true);
            stage.WriteOutput(0, 0, false);
            // Starting from 0x2001, bit 3 is set and bit 0 is cleared, giving 0x2008 with bit 13
            // kept.
            Assert.Equal(0x2008, Word("DIGITAL_OUTPUT"));
            Assert.Equal(1, stage.ReadDigitalOutput(0, 13));
            Assert.Equal(0, stage.ReadDigitalOutput(1, 0));
        }

        [Fact]
        public void VariablesReachTheirControllerNames()
        {
            var stage = Configured();
            Write("DIGITAL_OUTPUT", 0);
            // Each flag type maps to one DIGITAL_OUTPUT bit. The bits are not cleared between
            // iterations, so each check looks only at its own bit.
            foreach (var (type, bit) in new[] { (WSVariableType.RobotStatus, 6), (WSVariableType.PreAlignReady, 0), (WSVariableType.MFCError, 14), (WSVariableType.AlignerError, 1) })
            {
                stage.WriteVariable(type, true, -1, -1, -1);
                Assert.True(Bit("DIGITAL_OUTPUT", bit));
                Assert.Equal(1, stage.ReadVariable(type, -1, -1, -1));
            }

            stage.WriteVariable(WSVariableType.PreAlignOffset, 1.25, -1, -1, -1);
            Assert.Equal(1.25, Read("RZ_PCCD_OFFSET"));
            Assert.Equal(1.25, stage.ReadVariable(WSVariableType.PreAlignOffset, -1, -1, -1));
            // Focusparam takes an array; reading back with 1, 1, 2 returns the written 0.005.
            stage.WriteVariable(WSVariableType.Focusparam, new[] { 0.002, 0.005 }, 0, 1, 2);
            Assert.Equal(0.005, stage.ReadVariable(WSVariableType.Focusparam, 1, 1, 2));

            foreach (var (type, name) in new[] { (WSVariableType.IsSwapStandby, "Swap_Standby"), (WSVariableType.IsSwapping, "Swapping"), (WSVariableType.IsSwapError, "Swapping_Error"), (WSVariableType.AbortOrientation, "Ori_Abort"), (WSVariableType.IsEnableAutoFocus, "Auto_Focus_SW") })
            {
                // Each type writes the named controller variable at index 0, 0, which is read back
                // here directly with ACSC_NONE as the buffer.
                stage.WriteVariable(type, 1, 0, 0, -1);
                Assert.Equal(1, Acs.ReadVariable(name, ProgramBuffer.ACSC_NONE, 0, 0));
                Assert.Equal(1, stage.ReadVariable(type, 0, 0, -1));
            }
            // Disable and EnableFocusOnTheFly switch the same Auto_Focus_SW variable that
            // IsEnableAutoFocus writes.
            stage.DisableFocusOnTheFly();
            Assert.Equal(0, Acs.ReadVariable("Auto_Focus_SW", ProgramBuffer.ACSC_NONE, 0, 0));
            stage.EnableFocusOnTheFly();
            Assert.Equal(1, Acs.ReadVariable("Auto_Focus_SW", ProgramBuffer.ACSC_NONE, 0, 0));

            Write("Rz_M", new[] { -1.0, -2.0, -3.0 });
            // Writing AsynRzArray at index 0 replaces only the first element of Rz_M; reading with
            // -1 returns the whole array.
            stage.WriteVariable(WSVariableType.AsynRzArray, -9.5, 0, 0, -1);
            Assert.Equal(new[] { -9.5, -2.0, -3.0 }, stage.ReadVariable(WSVariableType.AsynRzArray, -1, -1, -1));
            Write("Rz_Index_M", 7);
            Write("Rz_Start_Pos_S", -45.5);
            // Rz_Index_M and Rz_Start_Pos_S back AsynRzIndex and AsynStartPosRz.
            Assert.Equal(7, stage.ReadVariable(WSVariableType.AsynRzIndex, -1, -1, -1));
            Assert.Equal(-45.5, stage.ReadVariable(WSVariableType.AsynStartPosRz, -1, -1, -1));
        }

        [Fact]
        public void OrientationNeedsAWaferAndReturnsTheNormalisedRz()
        {
            var stage = Configured();
            Place(Rz, 30);
            Inputs(vacuum: 0);
            // With no vacuum there is no wafer, so Orientation is refused, while Centering still
            // runs and returns Rz 30 normalised to -330.
            Assert.StartsWith("Can not execute", Assert.Throws<Exception>(() => stage.OrientationAndStress("Orientation")).Message);
            Assert.Equal(-330, stage.OrientationAndStress("Centering"), 9);

            Inputs(vacuum: 1300);
            Place(Rz, 10);
            // With a wafer present, Orientation returns Rz 10 normalised to -350.
            Assert.Equal(-350, stage.OrientationAndStress("Orientation"), 9);

            stage.EdgeAcq();
            stage.ExecuteBuffer(3, 100, false);
            stage.ExecuteBuffer(3, 100, true, "Label");
            stage.StopBuffer(3);
            stage.DisconnectServer();
            // After DisconnectServer, buffer calls fail with 0x1 like the other controller calls.
            Assert.Equal("0x1", Assert.Throws<Exception>(() => stage.ExecuteBuffer(3, 100)).Message);
        }

        [Fact]
        public void StressMeasureRunsTheProgramAndReturnsItsResults()
        {
            var stage = Configured();
            double r = 0, rz = 0;
            // This call supplies the Rz stress velocity 30 that StressMeasure later writes to
            // Rz_Stress_vel.
            stage.CalcStartPositionOffSet(4, 30, ref r, ref rz);
            // The result variables are filled in advance: Rz_Index_M, Rz_M and Z_M come back as
            // index, rzArray and fsArray.
            Write("Rz_Index_M", 3);
            Write("Rz_M", new[] { -1.0, -2.0, -3.0 });
            Write("Z_M", new[] { 0.1, 0.2, 0.3 });
            int index = 0;
            var rzArray = new List<double>();
            var fsArray = new List<double>();

            stage.StressMeasure(Points((Axis.Y, 0)), 10, 0.5, 60, ref index, ref rzArray, ref fsArray);

            // Start, interval and end reach R_Start_Pos_S, R_Interver_S and R_End_Pos_S unchanged.
            Assert.Equal(new object[] { 10.0, 0.5, 60.0, 30.0 }, new[] { "R_Start_Pos_S", "R_Interver_S", "R_End_Pos_S", "Rz_Stress_vel" }.Select(Read));
            Assert.Equal(3, index);
            Assert.Equal(new[] { -1.0, -2.0, -3.0 }, rzArray);
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, fsArray);
            // VEL is back at the common-mode values afterwards.
            Assert.Equal(new double[] { 68, 98, 58, 13 }, Doubles("VEL").Take(4));
        }

        [Fact]
        public void CalcStartPositionOffSetUsesTheStressParametersWithinTheLimits()
        {
            var stage = Configured();
            double r = 0, rz = 0;
            stage.CalcStartPositionOffSet(4, 30, ref r, ref rz);
            // For velocities 4 and 30 the offsets are r = 2 and rz = 20 times the square root of
            // 0.5, about 14.142.
            Assert.Equal(2, r, 9);
            Assert.Equal(20 * Math.Sqrt(0.5), rz, 9);

            foreach (var (rVel, rzVel) in new[] { (6.5, 30.0), (4.0, 241.0) })
            {
                // Outputs are preset to -1, so the assertion shows they are left unwritten when
                // rVel is 6.5 or rzVel is 241.
                r = rz = -1;
                stage.CalcStartPositionOffSet(rVel, rzVel, ref r, ref rz);
                Assert.Equal(new[] { -1.0, -1.0 }, new[] { r, rz });
            }
        }

        /// <summary>Plays the gripper's sensor: outputs 12 and 15 drive it closed or open.</summary>
        private static async Task PlayGripper(CancellationToken stop)
        {
            var own = Open();
            while (!stop.IsCancellationRequested)
            {
                int output = (int)own.ReadVariable("DIGITAL_OUTPUT");
                // Only one of the two bits counts. Bit 12 alone means Closed and bit 15 alone
                // means Open, while both or neither give -1, which leaves the input untouched.
                int state = (output >> 12 & 1) == 1 && (output >> 15 & 1) == 0 ? Closed : (output >> 15 & 1) == 1 && (output >> 12 & 1) == 0 ? Open : -1;
                if (state != -1)
                    own.WriteVariable(state, "DIGITAL_INPUT", ProgramBuffer.ACSC_NONE, 0, 0);
                // Polls every 10 ms until the token is cancelled.
                await Task.Delay(10);
            }
        }

        [Fact]
        public void GripperWritesBothOutputsAndWaitsForItsSensor()
        {
            var stage = Configured();
            Inputs(gripper: Closed);
            // Bit 0 is set beside bit 12 so the assertions can show that the gripper calls keep
            // unrelated output bits.
            Write("DIGITAL_OUTPUT", 1 << 12 | 1);
            using (var stop = new CancellationTokenSource())
            {
                Task sensor = PlayGripper(stop.Token);
                stage.GripperOpen();
                // Opening sets bit 15 and clears bit 12, and the played sensor already shows Open
                // when GripperOpen returns.
                Assert.Equal(1 << 15 | 1, Word("DIGITAL_OUTPUT"));
                Assert.Equal(Open, stage.ReadDigitalInput(0));
                stage.GripperClose();
                Assert.Equal(1 << 12 | 1, Word("DIGITAL_OUTPUT"));
                Assert.Equal(Closed, stage.ReadDigitalInput(0));
                stop.Cancel();
                // Waiting on the task lets the loop finish before the using block disposes the
                // token source.
                sensor.Wait();
            }

            // Already in place: nothing is written.
            Write("DIGITAL_OUTPUT", 0);
            stage.GripperClose();
            Inputs(gripper: Open);
            stage.GripperOpen();
            Assert.Equal(0, Word("DIGITAL_OUTPUT"));

            // A sensor that never follows fails once the attempts run out.
            Assert.Contains("gripper close failed", Assert.Throws<Exception>(() => stage.GripperClose()).Message);
            Inputs(gripper: Closed);
            Assert.Contains("gripper open failed", Assert.Throws<Exception>(() => stage.GripperOpen()).Message);
        }

        [Fact]
        public void JogStopAndPegWorkOnTheAxes()
        {
            var stage = Configured();
            Place(Z, 0);
            stage.JogRz(Axis.Rz, 10);
            // JogRz leaves Rz moving, and StopAxisMove returns its axis state to no flag.
            Assert.Equal(AxisStates.ACSC_AST_MOVE, Acs.GetAxisState(Rz));
            stage.StopAxisMove(Axis.Rz);
            Assert.Equal((AxisStates)0, Acs.GetAxisState(Rz));
            stage.JogZ(Axis.Z, 2, 3.5);
            // JogZ with 2 and 3.5 leaves Z at 3.5, starting from 0, when read right after the
            // call.
            Assert.Equal(3.5, Acs.GetFPosition(Z));

            stage.SetPEG(1, 0.5, 20, Axis.X);
            stage.StartPEG(Axis.X);
            stage.StopPEG(Axis.X);
            stage.DisconnectServer();
            // PEG calls go to the controller, so after DisconnectServer StartPEG fails with 0x1.
            Assert.Equal("0x1", Assert.Throws<Exception>(() => stage.StartPEG(Axis.X)).Message);
        }

        [Fact]
        public void LightTowerSignalsSetTheirBitsAndClearAlarmClearsThem()
        {
            var stage = Configured();
            Write("DIGITAL_OUTPUT2", 0);
            // Each state signal pairs with a blink signal: On sets the signal's own bit, Blink
            // adds the partner's bit, and Off clears both, returning the word to 0.
            foreach (var (signal, blink) in new[] { (Signal.StateYellow, Signal.AlarmYellow), (Signal.StateOrange, Signal.BarCode), (Signal.StateBlue, Signal.DetectFace), (Signal.StateRed, Signal.InZero) })
            {
                stage.LightTowerChangeSignal(signal, SignalStatus.On);
                Assert.Equal(1 << (int)signal, Word("DIGITAL_OUTPUT2"));
                stage.LightTowerChangeSignal(signal, SignalStatus.Blink);
                Assert.Equal(1 << (int)signal | 1 << (int)blink, Word("DIGITAL_OUTPUT2"));
                stage.LightTowerChangeSignal(signal, SignalStatus.Off);
                Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            }
            // For StateGeen and StateGreen, Blink adds no second bit and only the signal's own bit
            // stays set.
            foreach (var signal in new[] { Signal.StateGeen, Signal.StateGreen })
            {
                stage.LightTowerChangeSignal(signal, SignalStatus.On);
                stage.LightTowerChangeSignal(signal, SignalStatus.Blink);
                Assert.Equal(1 << (int)signal, Word("DIGITAL_OUTPUT2"));
                stage.LightTowerChangeSignal(signal, SignalStatus.Off);
                Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            }

            // The buzzer has no output of its own, so its bit is left alone.
            Write("DIGITAL_OUTPUT2", -1);
            stage.LightTowerClearAlarm();
            // ~0x5FF clears bits 0 to 8 and bit 10, and keeps bit 9 and every bit from 11 up.
            Assert.Equal(~0x5FF, Word("DIGITAL_OUTPUT2"));
        }

        [Fact]
        public void SimulatorMovesAtOnceAndFollowsTheWaferThroughTheExchange()
        {
            WaferStageDriverInterface stage = new WaferStageDriverSim();
            // No ConnectServer is needed; X ends at 5 - 2 = 3 and the untouched Y stays at 0.
            stage.AxisMovePosition(Axis.X, 5);
            stage.AxisMoveRelative(Axis.X, -2);
            stage.Move2Point(Points((Axis.Rz, -90), (Axis.Z, 1)));
            stage.AxisSetVelocity(Axis.Y, 7);
            WaferStageStatus status = stage.GetStatus();
            Assert.Equal(new[] { 0, -90, 3, 1.0 }, status.AxisSt.Select(a => a.ActualPosition));
            Assert.Equal(7, status.AxisSt[(int)Axis.Y].Velocity);
            Assert.Equal(3, stage.AxisFeedBackPosition(Axis.X));

            var sim = (WaferStageDriverSim)stage;
            string Flags() { var s = stage.GetStatus(); return $"{s.WaferLoadPosExist} {s.WaferUnLoadPosExist} {s.WaferOnStage}"; }
            stage.Initialize();
            Assert.Equal("False False False", Flags());
            // Each exchange step rewrites the three flags: load position, unload position and
            // wafer on stage.
            sim.PrepareLoad();
            Assert.Equal("True False False", Flags());
            // Load clears the load flag and sets WaferOnStage; PrepareUnLoad then swaps
            // WaferOnStage for the unload flag.
            sim.Load();
            Assert.Equal("False False True", Flags());
            sim.PrepareUnLoad();
            Assert.Equal("False True False", Flags());
            // A second PrepareLoad adds the load flag without clearing the unload flag, and UnLoad
            // clears both.
            sim.PrepareLoad();
            Assert.Equal("True True False", Flags());
            sim.UnLoad();
            Assert.Equal("False False False", Flags());
            // AutoLoad returns -100 and leaves a wafer on the stage, and AutoUnLoad removes it.
            Assert.Equal(-100, sim.AutoLoad());
            Assert.Equal("False False True", Flags());
            sim.AutoUnLoad();
            Assert.Equal("False False False", Flags());
            // In the simulator, Orientation also places a wafer on the stage.
            sim.OrientationAndStress("Orientation", false);
            Assert.Equal("False False True", Flags());
        }

        [Fact]
        public void SimulatorGivesStressDataVariablesAndReadsTheConfiguration()
        {
            WaferStageDriverInterface stage = new WaferStageDriverSim();
            int start = 0;
            var rzRecord = new List<double>();
            var fsRecord = new List<double>();
            // With start 0, step 1 and end 10, the simulator still returns 2500 records, and start
            // comes back equal to the record count.
            stage.StressMeasure(Points(), 0, 1, 10, ref start, ref rzRecord, ref fsRecord);
            Assert.Equal(2500, start);
            Assert.Equal(2500, rzRecord.Count);
            Assert.Equal(-24990, rzRecord.Last());
            Assert.Equal(0.62475, fsRecord.Last(), 9);

            // The simulator answers variable reads with fixed values, and with null for
            // RobotStatus.
            Assert.Equal(1000, stage.ReadVariable(WSVariableType.DistanceIndex, 0, 0, 0));
            Assert.Equal(0.0, stage.ReadVariable(WSVariableType.Diameter, 0, 0, 0));
            Assert.Equal(new double[10], stage.ReadVariable(WSVariableType.RecordPositions, 0, 0, 0));
            Assert.Null(stage.ReadVariable(WSVariableType.RobotStatus, 0, 0, 0));

            stage.SetMoveMode(MoveMode.Reset);
            Assert.Throws<NullReferenceException>(() => stage.SetMoveMode((MoveMode)99));
        }
    }
}
