/*
 * Exercises the FD wafer-stage driver against the shared simulated motion controller. Most tests
 * build a connected, configured driver through Configured, set up controller state with the
 * Controller helpers (Place, Write, Inputs), call the driver, then read variables, motor states
 * and positions back to check what the driver wrote or reported. Motion checks fail with a
 * DeviceException whose message is a numeric code. Controller calls fail with a plain Exception
 * whose message is a hex code such as 0x1. Controller state carries over between tests, so each
 * test first writes the variables and axis positions it depends on. The last two tests use
 * WaferStageDriverSim without calling ConnectServer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ACS.SPiiPlusNET;
using TALTALOR.Common.Base;
using TALTALOR.Common.Equipment;
using TALTALOR.Peripheral.Norlerio.WaferStages.FD;
using Xunit;
using static Tests.Controller;
using AcsAxis = ACS.SPiiPlusNET.Axis;
using Axis = TALTALOR.Common.Equipment.Axis;
using Signal = TALTALOR.Common.Equipment.LightTowerSignal;

namespace Tests
{
    public class FDTests
    {
        // Controller axes of the FD stage.
        private const AcsAxis Y = AcsAxis.ACSC_AXIS_0, X = AcsAxis.ACSC_AXIS_1, Z = AcsAxis.ACSC_AXIS_4, Rz = AcsAxis.ACSC_AXIS_5;

        /// <summary>
        /// Connects a new driver and downloads the ECS.WS configuration branch, which writes the
        /// transport velocities and gains into the controller. Tests that need the configured
        /// values start from here rather than from a bare driver.
        /// </summary>
        private static WaferStageDriver Configured()
        {
            var stage = new WaferStageDriver();
            stage.ConnectServer("127.0.0.1");
            stage.DownloadMC(Ws);
            return stage;
        }

        /// <summary>Gripper board, sensor board, raw chuck vacuum (A_IN 0), factory vacuum and pressure.</summary>
        private static void Inputs(int gripper = 90, int sensors = 0, int vacuum = 0, int factoryVacuum = 232, int pressure = 565)
        {
            // DIGITAL_INPUT holds two words: gripper board at index 0 and sensor board at index 1.
            // ANALOG_INPUT index 0 is written as 0, index 1 is factory vacuum and index 2 is
            // pressure. Going by the later asserts, the default gripper 90 reads as open, and 232
            // and 565 both convert to 10.
            Write("DIGITAL_INPUT", new[] { gripper, sensors });
            Write("A_IN", new[] { vacuum });
            Write("ANALOG_INPUT", new[] { 0, factoryVacuum, pressure });
        }

        [Fact]
        public void ControllerCallsBeforeConnectingReachTheCallerWithTheCode()
        {
            // A driver that has never connected fails a controller call with a plain Exception
            // carrying 0x1, and keeps the ACSException as its inner exception.
            var stage = new WaferStageDriver();
            var error = Assert.Throws<Exception>(() => stage.AxisEnable(Axis.X));
            Assert.Equal("0x1", error.Message);
            Assert.IsType<ACSException>(error.InnerException);

            stage.ConnectServer("127.0.0.1");
            stage.AxisEnable(Axis.X);
            Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState(X));
            // A second DisconnectServer fails with the same 0x1 code as a call made before
            // connecting.
            stage.DisconnectServer();
            Assert.Equal("0x1", Assert.Throws<Exception>(() => stage.DisconnectServer()).Message);
        }

        [Fact]
        public void DownloadMCAndSetMoveModeWriteTheParametersAtTheFDAxes()
        {
            // Axes 2 and 3 are not FD axes. Seeding them with 777 and 888 lets the next assert
            // show that DownloadMC does not overwrite them.
            Write("VEL", new double[] { 0, 0, 777, 888, 0, 0 });
            var stage = Configured();
            // Transport: Y 63 at axis 0, X 53 at 1, Z 8 at 4, Rz 93 at 5; axes 2 and 3 keep theirs.
            Assert.Equal(new double[] { 63, 53, 777, 888, 8, 93 }, Doubles("VEL"));
            // SLPKP is checked only at the FD controller axes 0, 1, 4 and 5, which are Y, X, Z and
            // Rz in that order.
            Assert.Equal(new double[] { 113, 103, 133, 123 }, new[] { 0, 1, 4, 5 }.Select(i => Doubles("SLPKP")[i]));

            Place(Z, 0);
            // Z's range limit lies between 10 and 10.5: 10.5 is refused with 16033 and 10 is
            // accepted.
            Assert.Equal("16033", Assert.Throws<DeviceException>(() => stage.AxisMovePosition(Axis.Z, 10.5)).Message);
            stage.AxisMovePosition(Axis.Z, 10);

            double r = 0, rz = 0;
            // After CalcStartPositionOffSet(4, 30), SetMoveMode(Stress) gives X 4 and Rz 30, the
            // same values passed as rVel and rzVel. Y becomes 64 and Z 9, while axes 2 and 3 still
            // hold 777 and 888.
            stage.CalcStartPositionOffSet(4, 30, ref r, ref rz);
            stage.SetMoveMode(MoveMode.Stress);
            Assert.Equal(new double[] { 64, 4, 777, 888, 9, 30 }, Doubles("VEL"));
        }

        [Fact]
        public void InitializeLoadsTheConfigurationAndKeepsTheVacuumOpenOnlyWithAWafer()
        {
            var stage = new WaferStageDriver();
            stage.ConnectServer("127.0.0.1");
            // VEL is set to all ones and only the Vent bit is set, so the asserts show that
            // Initialize rewrote both. Rz goes back to 93 from the configuration, and the outputs
            // are replaced by VacuumUp alone.
            Write("VEL", new double[] { 1, 1, 1, 1, 1, 1 });
            Write("DIGITAL_OUTPUT", 1 << (int)DOutputP0Bit.Vent);
            Inputs(vacuum: 300);
            stage.Initialize();
            Assert.Equal(93, Doubles("VEL")[5]);
            Assert.Equal(1 << (int)DOutputP0Bit.VacuumUp, Word("DIGITAL_OUTPUT"));

            // With a raw chuck vacuum of 0 instead of 300, Initialize leaves DIGITAL_OUTPUT at 0,
            // so VacuumUp is cleared too.
            Inputs(vacuum: 0);
            stage.Initialize();
            Assert.Equal(0, Word("DIGITAL_OUTPUT"));
        }

        [Fact]
        public void TerminateDisablesTheMotors()
        {
            var stage = Configured();
            foreach (var axis in new[] { Axis.X, Axis.Y, Axis.Z, Axis.Rz })
                stage.AxisEnable(axis);
            stage.Terminate();
            // Motor state 0 means no state bits at all, so each of the four FD axes ends disabled.
            Assert.All(new[] { X, Y, Z, Rz }, a => Assert.Equal((MotorStates)0, Acs.GetMotorState(a)));
        }

        [Fact]
        public void SafeStatusConvertsTheSensors()
        {
            var stage = Configured();
            // The asserts expect these results from this input: left fan and left door set; right
            // fan, right door and robot clear. With gripper 165 read as closed, a wafer shows at
            // the load position but not at unload. The raw vacuum 32767 converts to 350.
            Inputs(gripper: 165, sensors: 0x10 | 0x1000 | 0x2 | 0x4, vacuum: 32767);
            WaferStageStatus status = stage.GetSafeStatus();
            Assert.True(status.LeftFan);
            Assert.False(status.RightFan);
            Assert.True(status.LeftDoorOpen);
            Assert.False(status.RightDoorOpen);
            Assert.False(status.RobotExist);
            Assert.Equal(350, status.ChuckVacuum, 6);
            Assert.Equal(10, status.FactoryVacuum, 6);
            Assert.Equal(10, status.FactoryPressure, 6);
            Assert.True(status.GripperClose);
            Assert.True(status.WaferLoadPosExist);
            Assert.False(status.WaferUnLoadPosExist);

            // A different sensor word with the same closed gripper flips the door flags and
            // reports the robot and a wafer at unload instead of load.
            Inputs(gripper: 165, sensors: 0x20 | 0x1);
            status = stage.GetSafeStatus();
            Assert.False(status.LeftFan || status.RightFan);
            Assert.False(status.LeftDoorOpen);
            Assert.True(status.RightDoorOpen);
            Assert.True(status.RobotExist);
            Assert.True(status.WaferUnLoadPosExist);
            Assert.False(status.WaferLoadPosExist);

            // An open gripper reports no wafer at either position.
            Inputs(gripper: 90, sensors: 0x3);
            status = stage.GetSafeStatus();
            Assert.False(status.GripperClose);
            Assert.False(status.WaferLoadPosExist || status.WaferUnLoadPosExist);
        }

        [Fact]
        public void StatusWithoutMoveAddsTheAxesAndTheWafer()
        {
            var stage = Configured();
            Inputs(sensors: 0x10, vacuum: 300);
            Place(X, 12);
            // Y is placed disabled, so its entry must show Enable false while still reporting -4
            // as its SetPosition.
            Place(Y, -4, false);
            // The velocity set here is what the status reports for X, alongside X's enabled state
            // and its position 12.
            stage.AxisSetVelocity(Axis.X, 6);
            WaferStageStatus status = stage.GetWaferStatusWithoutMove();
            Assert.True(status.WaferOnStage);
            Assert.True(status.LeftDoorOpen);
            Assert.True(status.AxisSt[(int)Axis.X].Enable);
            Assert.Equal(12, status.AxisSt[(int)Axis.X].ActualPosition);
            Assert.Equal(6, status.AxisSt[(int)Axis.X].Velocity);
            Assert.False(status.AxisSt[(int)Axis.Y].Enable);
            Assert.Equal(-4, status.AxisSt[(int)Axis.Y].SetPosition);
        }

        [Fact]
        public void GetStatusLowersZFromTheLoadWindowAndBringsItBack()
        {
            var stage = Configured();
            // A closed gripper (165) with sensor 0x1 reports a wafer at the unload position. With
            // Z enabled at 4, GetStatus moves Z and returns it, so Z reads 4 again afterwards.
            Inputs(gripper: 165, sensors: 0x1, vacuum: 0);
            Place(Z, 4);
            WaferStageStatus status = stage.GetStatus();
            Assert.True(status.WaferUnLoadPosExist);
            Assert.False(status.WaferOnStage);
            Assert.Equal(4, Acs.GetFPosition(Z));

            // A disabled Z shows that the move is tried inside the window only.
            Place(Z, 4, false);
            // With Z disabled at 4, GetStatus fails with 16008 from the attempted move. At 8 no
            // move is tried, so 8 lies outside the window, and the unload flag is still reported.
            Assert.Equal("16008", Assert.Throws<DeviceException>(() => stage.GetStatus()).Message);
            Place(Z, 8, false);
            Assert.True(stage.GetStatus().WaferUnLoadPosExist);
        }

        [Fact]
        public void ExchangeStatusJudgesTheVacuumForEachStep()
        {
            var stage = Configured();
            // With raw vacuum 300, each exchange step reports the left door sensor, and all three
            // unload steps report a wafer on the stage.
            Inputs(sensors: 0x10, vacuum: 300);
            foreach (var step in new[] { ExchangeStatus.AutoLoading, ExchangeStatus.AutoUnLoading, ExchangeStatus.PrepareLoading })
                Assert.True(stage.GetWaferExchangeStatus(step).LeftDoorOpen);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.AutoUnLoadedInMechanism).WaferOnStage);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.PreUnLoadUnLoadedInMechanism).WaferOnStage);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.PreUnLoadUnLoadedInStage).WaferOnStage);

            // 1000 is below the open limit (1200) but above the close limit (500).
            Inputs(vacuum: 0);
            // Raw vacuum 0 still counts as a wafer only for PreUnLoadUnLoadedInMechanism, so that
            // step is judged against a different limit than the other two. At -600 it is gone
            // there as well.
            Assert.False(stage.GetWaferExchangeStatus(ExchangeStatus.AutoUnLoadedInMechanism).WaferOnStage);
            Assert.True(stage.GetWaferExchangeStatus(ExchangeStatus.PreUnLoadUnLoadedInMechanism).WaferOnStage);
            Assert.False(stage.GetWaferExchangeStatus(ExchangeStatus.PreUnLoadUnLoadedInStage).WaferOnStage);
            Inputs(vacuum: -600);
            Assert.False(stage.GetWaferExchangeStatus(ExchangeStatus.PreUnLoadUnLoadedInMechanism).WaferOnStage);
        }

        [Fact]
        public void Move2PointChecksEachMovingAxisAndTurnsRzTheShortWay()
        {
            var stage = Configured();
            Place(X, 0, false);
            Place(Y, 0, false);
            Place(Z, 0);
            Place(Rz, -350);
            // Y is disabled, so moving it is refused with 16008.
            Assert.Equal("16008", Assert.Throws<DeviceException>(() => stage.Move2Point(Points((Axis.Y, 5)))).Message);
            Acs.Enable(Y);
            // With Y enabled, the target 151 is out of range and gives 16033, so each moving axis
            // is checked for both enable and range.
            Assert.Equal("16033", Assert.Throws<DeviceException>(() => stage.Move2Point(Points((Axis.Y, 151)))).Message);

            // X is disabled but already at its target, so it is skipped.
            stage.Move2Point(Points((Axis.X, 0), (Axis.Y, 20), (Axis.Z, -2), (Axis.Rz, -10)));
            Assert.Equal(20, Acs.GetFPosition(Y));
            Assert.Equal(-2, Acs.GetFPosition(Z));
            // Rz starts at -350 and the feedback reads -10, the target kept inside (-360, 0].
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
            // X at 20 moved by 131 would reach 151, so the relative step is refused with 16033 as
            // a target out of range.
            Assert.Equal("16033", Assert.Throws<DeviceException>(() => stage.AxisMoveRelative(Axis.X, 131)).Message);

            // A relative Rz move past 0 is checked and ends normalised into (-360, 0].
            stage.AxisMoveRelative(Axis.Rz, 130);
            // -100 + 130 = 30, which is normalised by subtracting 360 to give -330.
            Assert.Equal(-330, Acs.GetFPosition(Rz), 9);
            stage.AxisMovePosition(Axis.Rz, -20);
            Assert.Equal(-20, Acs.GetFPosition(Rz), 9);

            // Move2Point4Stress moves X and Z together to their targets.
            stage.Move2Point4Stress(Points((Axis.X, 5), (Axis.Z, 2)));
            Assert.Equal(new[] { 5, 2.0 }, new[] { Acs.GetFPosition(X), Acs.GetFPosition(Z) });
            Acs.Disable(Z);
            Assert.Equal("16008", Assert.Throws<DeviceException>(() => stage.AxisMoveRelative(Axis.Z, 1)).Message);
            // Once Z is disabled, both the relative move and the stress move report 16008, the
            // latter even though X is still enabled.
            Assert.Equal("16008", Assert.Throws<DeviceException>(() => stage.Move2Point4Stress(Points((Axis.X, 6), (Axis.Z, 3)))).Message);
        }

        [Fact]
        public void EnableVelocityAndPositionsUseTheFDAxes()
        {
            var stage = Configured();
            stage.AxisEnable(Axis.Z);
            Assert.Equal(MotorStates.ACSC_MST_ENABLE, Acs.GetMotorState(Z));
            stage.AxisDisable(Axis.Z);
            Assert.Equal((MotorStates)0, Acs.GetMotorState(Z));
            stage.AxisSetVelocity(Axis.X, 9);
            // AxisSetVelocity for X writes VEL index 1, X's controller axis, and AxisGetVelocity
            // reads the same value back.
            Assert.Equal(9, Doubles("VEL")[1]);
            Assert.Equal(9, stage.AxisGetVelocity(Axis.X));

            // Placed at 30, Rz reports its reference position as written, while the feedback
            // position is normalised to -330.
            Place(Rz, 30);
            Assert.Equal(30, stage.AxisReferencePosition(Axis.Rz));
            Assert.Equal(-330, stage.AxisFeedBackPosition(Axis.Rz));
        }

        [Fact]
        public void InputsAndOutputsReadAndKeepTheOtherBits()
        {
            var stage = Configured();
            Inputs(sensors: 0x30, vacuum: 321, pressure: 412);
            // ReadInput(2) reads ANALOG_INPUT index 2, ReadVacuumSensor(0) reads A_IN 0, and
            // ReadDigitalInput(1) reads the sensor word 0x30. In 0x30, bit 4 is set and bit 3 is
            // clear.
            Assert.Equal(412, stage.ReadInput(2));
            Assert.Equal(321, stage.ReadVacuumSensor(0));
            Assert.Equal(0x30, stage.ReadDigitalInput(1));
            Assert.Equal(1, stage.ReadDigitalInput(1, 4));
            Assert.Equal(0, stage.ReadDigitalInput(1, 3));

            // Starting from 0x2001, setting bit 3 gives 0x2009 and then clearing bit 0 gives
            // 0x2008. Bit 13 survives both writes, so each write changes only its own bit.
            Write("DIGITAL_OUTPUT", 0x2001);
            stage.WriteOutput(0, 3, true);
            stage.WriteOutput(0, 0, false);
            Assert.Equal(0x2008, Word("DIGITAL_OUTPUT"));
            Assert.Equal(1, stage.ReadDigitalOutput(0, 13));
            Assert.Equal(0, stage.ReadDigitalOutput(1, 0));
        }

        [Fact]
        public void VariablesReachTheirControllerNames()
        {
            var stage = Configured();
            // DIGITAL_OUTPUT starts at 0, and each switch variable maps to one output bit: Vacuum
            // 6, Gripper 12, StressMeasureOff 9, StressMeasureOn 8. The bits accumulate over the
            // loop, since only the current bit is asserted.
            Write("DIGITAL_OUTPUT", 0);
            foreach (var (type, bit) in new[] { (WSVariableType.Vacuum, 6), (WSVariableType.Gripper, 12), (WSVariableType.StressMeasureOff, 9), (WSVariableType.StressMeasureOn, 8) })
            {
                stage.WriteVariable(type, true, -1, -1, -1);
                Assert.True(Bit("DIGITAL_OUTPUT", bit));
                Assert.Equal(1, stage.ReadVariable(type, -1, -1, -1));
            }

            stage.WriteVariable(WSVariableType.RzOffset, 1.25, -1, -1, -1);
            // RzOffset is stored as the scalar RZ_PCCD_OFFSET.
            Assert.Equal(1.25, Read("RZ_PCCD_OFFSET"));
            Assert.Equal(1.25, stage.ReadVariable(WSVariableType.RzOffset, -1, -1, -1));
            stage.WriteVariable(WSVariableType.TargradForNotch, new[] { 0.002, 0.005 }, 0, 1, 2);
            // The array was written from index 0, and reading with first index 1 returns the
            // second element, 0.005.
            Assert.Equal(0.005, stage.ReadVariable(WSVariableType.TargradForNotch, 1, 1, 2));

            foreach (var (type, name) in new[] { (WSVariableType.Bernoulli, "Swap_Standby"), (WSVariableType.Swapping, "Swapping"), (WSVariableType.SwappingError, "Swapping_Error"), (WSVariableType.OriAbort, "Ori_Abort"), (WSVariableType.FocusOnTheFlySw, "Auto_Focus_SW") })
            {
                stage.WriteVariable(type, 1, 0, 0, -1);
                // The driver is called with indices 0, 0, -1 and the controller is read directly
                // at 0, 0. Bernoulli lands in Swap_Standby.
                Assert.Equal(1, Acs.ReadVariable(name, ProgramBuffer.ACSC_NONE, 0, 0));
                Assert.Equal(1, stage.ReadVariable(type, 0, 0, -1));
            }
            // These two calls write 0 and 1 to Auto_Focus_SW, the same variable as
            // FocusOnTheFlySw.
            stage.DisableFocusOnTheFly();
            Assert.Equal(0, Acs.ReadVariable("Auto_Focus_SW", ProgramBuffer.ACSC_NONE, 0, 0));
            stage.EnableFocusOnTheFly();
            Assert.Equal(1, Acs.ReadVariable("Auto_Focus_SW", ProgramBuffer.ACSC_NONE, 0, 0));

            Write("Rz_M", new[] { -1.0, -2.0, -3.0 });
            stage.WriteVariable(WSVariableType.RzPosition, -9.5, 0, 0, -1);
            // Writing RzPosition at index 0 replaces only the first element of Rz_M, and reading
            // with -1 indices returns the whole array.
            Assert.Equal(new[] { -9.5, -2.0, -3.0 }, stage.ReadVariable(WSVariableType.RzPosition, -1, -1, -1));
            Write("Rz_Index_M", 7);
            Write("Rz_Start_Pos_S", -45.5);
            // RzIndex reads Rz_Index_M and RzPositionBufferStart reads Rz_Start_Pos_S.
            Assert.Equal(7, stage.ReadVariable(WSVariableType.RzIndex, -1, -1, -1));
            Assert.Equal(-45.5, stage.ReadVariable(WSVariableType.RzPositionBufferStart, -1, -1, -1));
        }

        [Fact]
        public void OrientationNeedsAWaferAndReturnsTheNormalisedRz()
        {
            var stage = Configured();
            Place(Rz, 30);
            Inputs(vacuum: 0);
            // Without vacuum, Orientation is refused with a message starting "Can not execute",
            // while Centering still runs and returns Rz 30 normalised to -330.
            Assert.StartsWith("Can not execute", Assert.Throws<Exception>(() => stage.OrientationAndStress("Orientation")).Message);
            Assert.Equal(-330, stage.OrientationAndStress("Centering"), 9);

            Inputs(vacuum: 300);
            Place(Rz, 10);
            // With a wafer present, Rz 10 comes back as -350.
            Assert.Equal(-350, stage.OrientationAndStress("Orientation"), 9);

            // These buffer calls only need to complete without error. After DisconnectServer,
            // ExecuteBuffer fails with 0x1 like any other controller call.
            stage.EdgeAcq();
            stage.ExecuteBuffer(3, 100, false);
            stage.ExecuteBuffer(3, 100, true, "Label");
            stage.StopBuffer(3);
            stage.DisconnectServer();
            Assert.Equal("0x1", Assert.Throws<Exception>(() => stage.ExecuteBuffer(3, 100)).Message);
        }

        [Fact]
        public void StressMeasureRunsTheProgramAndReturnsItsResults()
        {
            var stage = Configured();
            double r = 0, rz = 0;
            // This runs first with rzVel 30, and StressMeasure then writes that 30 to
            // Rz_Stress_vel.
            stage.CalcStartPositionOffSet(4, 30, ref r, ref rz);
            // The results are seeded on the controller: index 3 plus three Rz and three Z samples,
            // which come back unchanged through the ref arguments.
            Write("Rz_Index_M", 3);
            Write("Rz_M", new[] { -1.0, -2.0, -3.0 });
            Write("Z_M", new[] { 0.1, 0.2, 0.3 });
            int index = 0;
            var rzArray = new List<double>();
            var fsArray = new List<double>();

            stage.StressMeasure(Points((Axis.X, 0)), 10, 0.5, 60, ref index, ref rzArray, ref fsArray);

            // Start 10, interval 0.5 and end 60 land in R_Start_Pos_S, R_Interver_S and
            // R_End_Pos_S.
            Assert.Equal(new object[] { 10.0, 0.5, 60.0, 30.0 }, new[] { "R_Start_Pos_S", "R_Interver_S", "R_End_Pos_S", "Rz_Stress_vel" }.Select(Read));
            Assert.Equal(3, index);
            Assert.Equal(new[] { -1.0, -2.0, -3.0 }, rzArray);
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, fsArray);
            // Afterwards Rz is back at the transport velocity 93.
            Assert.Equal(93, Doubles("VEL")[5]);
        }

        [Fact]
        public void CalcStartPositionOffSetUsesTheStressParametersWithinTheLimits()
        {
            var stage = Configured();
            double r = 0, rz = 0;
            stage.CalcStartPositionOffSet(4, 30, ref r, ref rz);
            // rVel 4 and rzVel 30 give r = 2 and rz = 20·√0.5, about 14.142.
            Assert.Equal(2, r, 9);
            Assert.Equal(20 * Math.Sqrt(0.5), rz, 9);

            foreach (var (rVel, rzVel) in new[] { (6.5, 30.0), (4.0, 241.0) })
            {
                // rVel 6.5 and rzVel 241 each fall outside the limits, and both refs keep their -1
                // seed, so nothing is written on rejection.
                r = rz = -1;
                stage.CalcStartPositionOffSet(rVel, rzVel, ref r, ref rz);
                Assert.Equal(new[] { -1.0, -1.0 }, new[] { r, rz });
            }
        }

        [Fact]
        public void JogStopAndPegWorkOnTheFDAxes()
        {
            var stage = Configured();
            Place(Z, 0);
            // JogRz leaves Rz moving until StopAxisMove clears its axis state. JogZ with 2 and 3.5
            // leaves Z at 3.5.
            stage.JogRz(Axis.Rz, 10);
            Assert.Equal(AxisStates.ACSC_AST_MOVE, Acs.GetAxisState(Rz));
            stage.StopAxisMove(Axis.Rz);
            Assert.Equal((AxisStates)0, Acs.GetAxisState(Rz));
            stage.JogZ(Axis.Z, 2, 3.5);
            Assert.Equal(3.5, Acs.GetFPosition(Z));

            stage.SetPEG(1, 0.5, 20, Axis.X);
            stage.StartPEG(Axis.X);
            stage.StopPEG(Axis.X);
            // SetPEG, StartPEG and StopPEG on X complete, while StartPEG on Axis.ALL fails with a
            // plain Exception 0x3.
            Assert.Equal("0x3", Assert.Throws<Exception>(() => stage.StartPEG(Axis.ALL)).Message);
        }

        [Fact]
        public void LightTowerSignalsSetTheirBitsAndClearAlarmClearsThem()
        {
            var stage = Configured();
            // Starting from 0, High sets the signal's bit in DIGITAL_OUTPUT2, Blink adds the
            // matching flash bit, and Low clears both.
            Write("DIGITAL_OUTPUT2", 0);
            foreach (var (signal, flash) in new[] { (Signal.UserCommand_Red, Signal.UserCommand_FlashRed), (Signal.UserCommand_Yellow, Signal.UserCommand_FlashYellow), (Signal.UserCommand_Green, Signal.UserCommand_FlashGreen), (Signal.UserCommand_Orange, Signal.UserCommand_FlashOrange) })
            {
                stage.LightTowerChangeSignal(signal, SignalStatus.High);
                Assert.Equal(1 << (int)signal, Word("DIGITAL_OUTPUT2"));
                stage.LightTowerChangeSignal(signal, SignalStatus.Blink);
                Assert.Equal(1 << (int)signal | 1 << (int)flash, Word("DIGITAL_OUTPUT2"));
                stage.LightTowerChangeSignal(signal, SignalStatus.Low);
                Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            }
            foreach (var signal in new[] { Signal.UserCommand_Blue, Signal.UserCommand_Chamber })
            {
                stage.LightTowerChangeSignal(signal, SignalStatus.High);
                stage.LightTowerChangeSignal(signal, SignalStatus.Blink);
                // Blue and Chamber have no flash bit, so Blink leaves only the signal's own bit.
                Assert.Equal(1 << (int)signal, Word("DIGITAL_OUTPUT2"));
                stage.LightTowerChangeSignal(signal, SignalStatus.Low);
                Assert.Equal(0, Word("DIGITAL_OUTPUT2"));
            }

            Write("DIGITAL_OUTPUT2", -1);
            stage.LightTowerClearAlarm();
            // From all ones, LightTowerClearAlarm clears bits 0 to 9 (0x3FF) and keeps every
            // higher bit.
            Assert.Equal(~0x3FF, Word("DIGITAL_OUTPUT2"));
        }

        [Fact]
        public void SimulatorMovesAtOnceAndFollowsTheWaferThroughTheExchange()
        {
            WaferStageDriverInterface stage = new WaferStageDriverSim();
            stage.AxisMovePosition(Axis.X, 5);
            stage.AxisMoveRelative(Axis.X, -2);
            stage.Move2Point(Points((Axis.Rz, -90), (Axis.Z, 1)));
            stage.AxisSetVelocity(Axis.Y, 7);
            WaferStageStatus status = stage.GetStatus();
            // The simulator applies moves at once, so X goes to 5, then -2 relative, and ends at
            // 3. Going by the asserted values, AxisSt lists Y, Rz, X and Z, so entry 0 carries Y's
            // velocity 7.
            Assert.Equal(new[] { 0, -90, 3, 1.0 }, status.AxisSt.Select(a => a.ActualPosition));
            Assert.Equal(7, status.AxisSt[0].Velocity);
            Assert.Equal(3, stage.AxisFeedBackPosition(Axis.X));

            var sim = (WaferStageDriverSim)stage;
            // Flags reports load position, unload position and on-stage, in that order.
            string Flags() { var s = stage.GetStatus(); return $"{s.WaferLoadPosExist} {s.WaferUnLoadPosExist} {s.WaferOnStage}"; }
            // Initialize clears all three flags. PrepareLoad sets load, Load moves the wafer onto
            // the stage, PrepareUnLoad moves it to unload, and UnLoad clears both positions.
            stage.Initialize();
            Assert.Equal("False False False", Flags());
            sim.PrepareLoad();
            Assert.Equal("True False False", Flags());
            sim.Load();
            Assert.Equal("False False True", Flags());
            sim.PrepareUnLoad();
            Assert.Equal("False True False", Flags());
            sim.PrepareLoad();
            Assert.Equal("True True False", Flags());
            sim.UnLoad();
            Assert.Equal("False False False", Flags());
            // AutoLoad returns -100 and leaves a wafer on the stage, AutoUnLoad removes it, and
            // OrientationAndStress puts one on the stage.
            Assert.Equal(-100, sim.AutoLoad());
            Assert.Equal("False False True", Flags());
            sim.AutoUnLoad();
            Assert.Equal("False False False", Flags());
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
            stage.StressMeasure(Points(), 0, 1, 10, ref start, ref rzRecord, ref fsRecord);
            // For start 0, interval 1 and end 10, the simulator gives start 2500 and 2500 samples,
            // with a last Rz of -24990 and a last force of 0.62475.
            Assert.Equal(2500, start);
            Assert.Equal(2500, rzRecord.Count);
            Assert.Equal(-24990, rzRecord.Last());
            Assert.Equal(0.62475, fsRecord.Last(), 9);

            // The simulator serves SERVER_SAMPLE_SIZE as 1000, LASER_HEAD_X as 0.0 and
            // NOTCH_ANGLE_ARRY as ten zeros, and returns null for Vacuum.
            Assert.Equal(1000, stage.ReadVariable(WSVariableType.SERVER_SAMPLE_SIZE, 0, 0, 0));
            Assert.Equal(0.0, stage.ReadVariable(WSVariableType.LASER_HEAD_X, 0, 0, 0));
            Assert.Equal(new double[10], stage.ReadVariable(WSVariableType.NOTCH_ANGLE_ARRY, 0, 0, 0));
            Assert.Null(stage.ReadVariable(WSVariableType.Vacuum, 0, 0, 0));

            stage.SetMoveMode(MoveMode.Search_ZeroPos);
            // Search_ZeroPos is accepted, while an undefined mode 99 throws
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => stage.SetMoveMode((MoveMode)99));
        }
    }
}
