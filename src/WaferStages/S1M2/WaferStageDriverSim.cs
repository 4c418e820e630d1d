/*
 * Simulates a wafer stage driver with no hardware behind it. Four axis positions and velocities
 * live in fields: moves overwrite or add to them, and every position or velocity read returns them
 * unchanged. A wafer-location state advances through PrepareLoad, Load, PrepareUnLoad, UnLoad and
 * the Auto variants, and GetStatus turns it into load-pin, unload-pin and on-stage flags.
 * Measurement calls block the caller with sleeps and return canned data. Many I/O, jog, buffer and
 * light-tower members do nothing or return fixed constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cimetrix.CimControlFramework.Configuration;
using TALTALOR.Common.Equipment;
using TALTALOR.Common.Logging;
using Cimetrix.Library;
using System.Threading;

namespace TALTALOR.Peripheral.Norlerio.WaferStages.S1M2
{
    public class WaferStageDriverSim : WaferStageDriverInterface
    {
        /// <summary>
        /// Wafer-location states used only inside the simulator; the code compares them by name,
        /// and GetStatus maps each to three presence flags.
        /// </summary>
        public enum StageStatus : int
        {
            Nosense = 0,
            OnTopPin = 1,
            OnTheStage = 2,
            OnLowPin = 3,
            OnTopAndLowPin = 4,
            NoWafer = 5,
            InTesting = 6,
            Init = 7,
        }

        /// <summary>
        /// Starts at Nosense, which GetStatus reports through its default branch as no wafer
        /// anywhere until a load or Initialize call changes it.
        /// </summary>
        private StageStatus mSimulationStatus = StageStatus.Nosense;
        /// <summary>
        /// Positions have no limits or travel time, so a move completes when its call returns and
        /// the next read yields exactly the commanded value.
        /// </summary>
        private double mXPosition = 0;
        private double mYPosition = 0;
        private double mRzPosition = 0;
        private double mZPosition = 0;
        /// <summary>
        /// Velocities are only stored and reported back; they never change how positions are
        /// updated.
        /// </summary>
        private double mXVelocity = 0;
        private double mYVelocity = 0;
        private double mRzVelocity = 0;
        private double mZVelocity = 0;

        /// <summary>
        /// Enabling or disabling has no effect; GetStatus reports every axis as enabled either way.
        /// </summary>
        public void AxisDisable(Axis ax) { }

        public void AxisEnable(Axis ax) { }

        /// <summary>
        /// Any axis other than X, Y, Rz or Z returns 0; AxisGetVelocity and AxisReferencePosition
        /// follow the same pattern.
        /// </summary>
        public double AxisFeedBackPosition(Axis ax)
        {
            if (ax == Axis.X)
                return mXPosition;
            else if (ax == Axis.Y)
                return mYPosition;
            else if (ax == Axis.Rz)
                return mRzPosition;
            else if (ax == Axis.Z)
                return mZPosition;
            else
                return 0;
        }

        public double AxisGetVelocity(Axis ax)
        {
            if (ax == Axis.X)
                return mXVelocity;
            else if (ax == Axis.Y)
                return mYVelocity;
            else if (ax == Axis.Rz)
                return mRzVelocity;
            else if (ax == Axis.Z)
                return mZVelocity;
            else
                return 0;
        }

        /// <summary>
        /// Homing leaves the stored position untouched.
        /// </summary>
        public void AxisHome(Axis ax) { }

        /// <summary>
        /// An unmatched axis is ignored silently rather than raising an error.
        /// </summary>
        public void AxisMovePosition(Axis ax, double position)
        {
            if (ax == Axis.X)
                mXPosition = position;
            else if (ax == Axis.Y)
                mYPosition = position;
            else if (ax == Axis.Rz)
                mRzPosition = position;
            else if (ax == Axis.Z)
                mZPosition = position;
        }

        /// <summary>
        /// Offsets accumulate on the stored value, e.g. X at 10 followed by AxisMoveRelative(X,
        /// -2.5) leaves X at 7.5.
        /// </summary>
        public void AxisMoveRelative(Axis ax, double distance)
        {
            if (ax == Axis.X)
                mXPosition += distance;
            else if (ax == Axis.Y)
                mYPosition += distance;
            else if (ax == Axis.Rz)
                mRzPosition += distance;
            else if (ax == Axis.Z)
                mZPosition += distance;
        }

        public void AxisSetVelocity(Axis ax, double velocity)
        {
            if (ax == Axis.X)
                mXVelocity = velocity;
            else if (ax == Axis.Y)
                mYVelocity = velocity;
            else if (ax == Axis.Rz)
                mRzVelocity = velocity;
            else if (ax == Axis.Z)
                mZVelocity = velocity;
        }

        /// <summary>
        /// Connection calls do nothing, so the driver works without ConnectServer ever being
        /// called.
        /// </summary>
        public void ConnectServer(string connectstr) { }

        public void DisconnectServer() { }

        public void DownloadMC(Branch mcBranch) { }

        /// <summary>
        /// Builds a fresh status from the fields on each call; actual and set positions are the
        /// same number because no motion lag is simulated.
        /// </summary>
        public WaferStageStatus GetStatus()
        {
            WaferStageStatus waferStage = new WaferStageStatus();
            // Slots are filled by casting each Axis value, so X, Y, Z and Rz must cast to distinct
            // indices 0 to 3 for all four to land in this length-4 array.
            AxisStatus[] axisStatus = new AxisStatus[4];
            AxisStatus X = new AxisStatus();
            AxisStatus Y = new AxisStatus();
            AxisStatus Z = new AxisStatus();
            AxisStatus Rz = new AxisStatus();

            X.ActualPosition = mXPosition;
            X.Enable = true;
            X.SetPosition = mXPosition;
            X.Velocity = mXVelocity;

            Y.ActualPosition = mYPosition;
            Y.Enable = true;
            Y.SetPosition = mYPosition;
            Y.Velocity = mYVelocity;

            Rz.ActualPosition = mRzPosition;
            Rz.Enable = true;
            Rz.SetPosition = mRzPosition;
            Rz.Velocity = mRzVelocity;

            Z.ActualPosition = mZPosition;
            Z.Enable = true;
            Z.SetPosition = mZPosition;
            Z.Velocity = mZVelocity;

            axisStatus[(int)Axis.X] = X;
            axisStatus[(int)Axis.Y] = Y;
            axisStatus[(int)Axis.Z] = Z;
            axisStatus[(int)Axis.Rz] = Rz;

            waferStage.AxisSt = axisStatus;
            // Pressure and vacuum readings are constants, independent of wafer state.
            waferStage.ChuckVacuum = -0.6;
            waferStage.FactoryPressure = 1;
            waferStage.FactoryVacuum = -0.7;

            // The low pins are the load position and the top pins the unload position.
            // InTesting and OnTheStage report a wafer on the stage. Init, NoWafer and Nosense
            // report no wafer anywhere.
            switch (mSimulationStatus)
            {
                case StageStatus.Init:
                    waferStage.WaferLoadPosExist = false;
                    waferStage.WaferUnLoadPosExist = false;
                    waferStage.WaferOnStage = false;
                    break;
                case StageStatus.InTesting:
                    waferStage.WaferLoadPosExist = false;
                    waferStage.WaferUnLoadPosExist = false;
                    waferStage.WaferOnStage = true;
                    break;
                case StageStatus.NoWafer:
                    waferStage.WaferLoadPosExist = false;
                    waferStage.WaferUnLoadPosExist = false;
                    waferStage.WaferOnStage = false;
                    break;
                case StageStatus.OnLowPin:
                    waferStage.WaferLoadPosExist = true;
                    waferStage.WaferUnLoadPosExist = false;
                    waferStage.WaferOnStage = false;
                    break;
                case StageStatus.OnTheStage:
                    waferStage.WaferLoadPosExist = false;
                    waferStage.WaferUnLoadPosExist = false;
                    waferStage.WaferOnStage = true;
                    break;
                // Both pin sets occupied, reached when PrepareLoad runs while a wafer still waits
                // on the top pins.
                case StageStatus.OnTopAndLowPin:
                    waferStage.WaferLoadPosExist = true;
                    waferStage.WaferUnLoadPosExist = true;
                    waferStage.WaferOnStage = false;
                    break;
                case StageStatus.OnTopPin:
                    waferStage.WaferLoadPosExist = false;
                    waferStage.WaferUnLoadPosExist = true;
                    waferStage.WaferOnStage = false;
                    break;
                // Nosense lands here, as would any int cast to StageStatus that names no listed
                // member.
                default:
                    waferStage.WaferLoadPosExist = false;
                    waferStage.WaferUnLoadPosExist = false;
                    waferStage.WaferOnStage = false;
                    break;
            }

            // Robot, fan and door flags are fixed, so interlock logic reading them always sees
            // fans on and doors closed.
            waferStage.RobotExist = false;
            waferStage.LeftFan = true;
            waferStage.RightFan = true;
            waferStage.LeftDoorOpen = false;
            waferStage.RightDoorOpen = false;

            return waferStage;
        }

        /// <summary>
        /// Resets only the wafer state; axis positions and velocities keep their values.
        /// </summary>
        public void Initialize()
        {
            mSimulationStatus = StageStatus.Init;
        }

        /// <summary>
        /// Applies the AxisMovePosition assignments in list order, so an axis listed twice ends at
        /// its later entry; a null list throws in the foreach.
        /// </summary>
        public void Move2Point(List<MotionParam> param)
        {
                foreach (MotionParam motionParam in param)
                {
                    if (motionParam.Ax == Axis.X)
                        mXPosition = motionParam.Pos;
                    else if (motionParam.Ax == Axis.Y)
                        mYPosition = motionParam.Pos;
                    else if (motionParam.Ax == Axis.Rz)
                        mRzPosition = motionParam.Pos;
                    else if (motionParam.Ax == Axis.Z)
                        mZPosition = motionParam.Pos;
                }
            }
            


        //读取实际控制输入值
        public double ReadInput(InReg id) {
            // Returns the same reading for every register id.
            return 2.45;
        }

        public void SetConfig(MoveMode mode) { }

        /// <summary>
        /// Like Initialize, resets only the wafer state.
        /// </summary>
        public void Terminate()
        {
            mSimulationStatus = StageStatus.Init;
        }

        public void WriteOutput(OutReg id, bool value) { }

        public double AxisReferencePosition(Axis ax)
        {
            if (ax == Axis.X)
                return mXPosition;
            else if (ax == Axis.Y)
                return mYPosition;
            else if (ax == Axis.Rz)
                return mRzPosition;
            else if (ax == Axis.Z)
                return mZPosition;
            else
                return 0;

        }

        //读取实际控制输入值
        public double ReadInput(byte id) {
            // Constant for every byte id, distinct from the 2.45 returned by the InReg overload.
            return 0.5;
        }

        //输出控制输出值
        public void WriteOutput(byte id, byte bitid, bool value) { }

        //读取数字输入位
        public int ReadDigitalInput(byte id) {
            // Returns the same value for every id.
            return 100;
        }

        /// <summary>
        /// Leads to OnTopAndLowPin only when a wafer sits on the top pins, i.e. after PrepareUnLoad
        /// without UnLoad; any other state, OnTheStage included, becomes OnLowPin.
        /// </summary>
        public void PrepareLoad()
        {
            if (mSimulationStatus == StageStatus.OnTopPin)
            {
                Log.WriteIfEnabled(LogCategory.Debug, "", "在未下片情况下执行了PrepareLoad，状态已改为OnTopAndLowPin(3)");
                mSimulationStatus = StageStatus.OnTopAndLowPin;
            }
            else
            {
                Log.WriteIfEnabled(LogCategory.Debug, "", "在无片情况下执行了PrepareLoad，状态已改为OnLowPin(2)");
                mSimulationStatus = StageStatus.OnLowPin;
            }
        }

        /// <summary>
        /// Checks no prior state; any state becomes OnTheStage.
        /// </summary>
        public void Load()
        {
            Log.WriteIfEnabled(LogCategory.Debug, "", "执行了Load，状态已改为OnTheStage(4)");
            mSimulationStatus = StageStatus.OnTheStage;
        }

        public void PrepareUnLoad()
        {
            // Blocks the calling thread for half a second before the state changes, so a
            // concurrent GetStatus still sees the old state meanwhile.
            Thread.Sleep(500);
            Log.WriteIfEnabled(LogCategory.Debug, "", "执行了PrepareUnLoad，状态已改为OnTopPin(1)");
            mSimulationStatus = StageStatus.OnTopPin;
        }

        /// <summary>
        /// Clears both pins at once, e.g. OnTopAndLowPin followed by UnLoad gives NoWafer, so a
        /// wafer waiting on the low pins is no longer reported.
        /// </summary>
        public void UnLoad()
        {
            Log.WriteIfEnabled(LogCategory.Debug, "", "执行了UnLoad，状态已改为NoWafer(0)");
            mSimulationStatus = StageStatus.NoWafer;
        }

        /// <summary>
        /// Jumps straight to OnTheStage from any state and returns the constant -100.
        /// </summary>
        public double AutoLoad()
        {
            Log.WriteIfEnabled(LogCategory.Debug, "", "执行了AutoLoad，状态已改为OnTheStage(4)");
            mSimulationStatus = StageStatus.OnTheStage;
            return -100;
        }

        /// <summary>
        /// Jumps straight to NoWafer from any state.
        /// </summary>
        public void AutoUnLoad()
        {
            Log.WriteIfEnabled(LogCategory.Debug, "", "执行了AutoUnLoad，状态已改为NoWafer(0)");
            mSimulationStatus = StageStatus.NoWafer;
        }
        //打开夹子
        public void GripperOpen() { }
        //闭合夹子
        public void GripperClose() { }
        /// <summary>
        /// Ignores the flag and only blocks the caller for 200 ms.
        /// </summary>
        public void ProcessesRepeatabilityModeSet(bool check)
        {
            Thread.Sleep(200);
        }

        public double OrientationAndStress(string label, bool needNotchToZeroRz = false)
        {
            // Set before the sleep, so another thread calling GetStatus sees a wafer on the stage
            // during the wait, and the state stays InTesting until a later load or unload call.
            mSimulationStatus = StageStatus.InTesting;
            // "Stress" blocks for about 30 s, "Orientation" only logs, and any other label does
            // neither; every path returns 0.
            if (label == "Stress") 
            {
                Log.WriteIfEnabled(LogCategory.Debug, "Debug-WSDriver", $"OrientationAndStress--[Stress] ---<<<");
                Thread.Sleep(30050);
            }                
            else if (label == "Orientation")            
                Log.WriteIfEnabled(LogCategory.Debug, "Debug-WSDriver", $"OrientationAndStress--[Orientation] ---<<<");                                                     
            
            return 0;
        }

        public void EdgeAcq()
        {

        }

        public WaferStageStatus ReadSensorValue()
        {
            WaferStageStatus waferStage = new WaferStageStatus();

            return waferStage;
        }

        public void JogRz(Axis ax, double velocity)
        {

        }

        public void StopAxisMove(Axis ax)
        {
            
        }

        public WaferStageStatus GetInterLockStatus()
        {
            WaferStageStatus waferStage = new WaferStageStatus();

            return waferStage;
        }

        public WaferStageStatus GetWaferStatus()
        {
            return new WaferStageStatus();
        }

        public void JogZ(Axis ax, double velocity, double Destination)
        {

        }

        /// <summary>
        /// Appends to the caller's lists without clearing them, so both must be non-null. The
        /// motion parameters and positions are only logged.
        /// </summary>
        public void StressMeasure(List<MotionParam> Params, double StartPos, double interval, double lastPoint, ref int startRz, ref List<double> rzRecord, ref List<double> fsRecord)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "Debug-WSDriver", $"StressMeasure--StartPos = {StartPos}, interval = {interval}, lastPoint = {lastPoint} ---<<<");
            // With one argument, C# overload resolution picks the single-parameter
            // OrientationAndStress, so this call sleeps 15 s, leaves the wafer state unchanged and
            // ignores the returned 1.
            OrientationAndStress("Stress");
            // Adds 2500 points: rz runs 0, -10, ..., -24990 and fs runs 0, 0.00025, ..., 0.62475.
            for (int i = 0; i < 2500; i++) 
            {
                rzRecord.Add(-i * 10);
                fsRecord.Add(i * 0.00025);
            }
            startRz = 2500;
        }

        public void CalcStartPositionOffSet(double rVel, double rzVel, ref double R, ref double Rz)
        {

        }

        public void SetStrssParams(double startTriggerX, double endTriggerX, double triggerStepX)
        {
            
        }

        public void StopBuffer(int bufferNo)
        {
            
        }

        public void SetMoveParams(MoveMode mode)
        {
            
        }

        public WaferStageStatus GetSafeStatus()
        {
            WaferStageStatus waferStage = new WaferStageStatus();

            return waferStage;
        }

        public WaferStageStatus GetWaferStatusWithoutMove()
        {
            WaferStageStatus waferStage = new WaferStageStatus();

            return waferStage;
        }

        public WaferStageStatus GetWaferExchangeStatus(ExchangeStatus status)
        {
            WaferStageStatus waferStage = new WaferStageStatus();

            return waferStage;
        }

        /// <summary>
        /// Returns boxed constants and ignores the indices and buffer id. Unlisted types return
        /// null, which the log prints as empty. Callers must unbox to the boxed type: casting the
        /// DistanceIndex result to double throws InvalidCastException because it holds an int.
        /// </summary>
        public object ReadVariable(WSVariableType variableType, int startIndex, int endIndex, int bufferID)
        {
            object ret = null;
            switch (variableType)
            {
                case WSVariableType.BufferType:                
                    ret = 0;                    
                    break;
                case WSVariableType.CmdType:
                    ret = 0;
                    break;
                case WSVariableType.Coordinate:
                    ret = 0.0;
                    break;
                case WSVariableType.Diameter:
                    ret = 0.0;
                    break;
                case WSVariableType.DistanceIndex:
                    ret = 1000;
                    break;
                case WSVariableType.DynaStorageIndex:
                    ret = 0;
                    break;
                case WSVariableType.DynaStorageOrient:
                    ret = 0;
                    break;
                case WSVariableType.DynaStorageStat:
                    ret = 0;
                    break;
                case WSVariableType.DynaStorageType:
                    ret = 0;
                    break;
                case WSVariableType.FlatBottom:
                    // A new zero-filled array on each call, so changes a caller makes are never
                    // seen again.
                    ret = new double[10];
                    break;
                case WSVariableType.RecordPointIndex:
                    ret = 10;
                    break;
                case WSVariableType.RecordPositions:
                    ret = new double[10];
                    break;
                case WSVariableType.RecordStatisIndex:
                    ret = 0;
                    break;
                default:
                    break;
            }

            Log.WriteIfEnabled(LogCategory.Peripheral, "WSSimulate", $"ReadVariable result = {ret}");
            return ret;
        }

        public void WriteVariable(WSVariableType variableType, object variableValue, int startIndex, int endIndex, int bufferID)
        {
            
        }

        /// <summary>
        /// Explicit interface member: calls through a WaferStageDriverInterface reference land here
        /// and do nothing, while calls on the class type reach the public overload returning 2.45.
        /// </summary>
        void WaferStageDriverInterface.ReadInput(InReg id)
        {
            
        }

        public int ReadDigitalInput(byte id, byte bitID)
        {
            return 1;
        }

        /// <summary>
        /// Chosen for single-argument calls; only "Stress" blocks, for 15 s, and the wafer state is
        /// never touched.
        /// </summary>
        public double OrientationAndStress(string label)
        {
           if (label == "Stress")
                System.Threading.Thread.Sleep(15000);
            return 1;
        }

        /// <summary>
        /// Reads this mode's control and move parameter branches for each axis from the "ECS.WS"
        /// configuration branch, then parses each parameter row across the four axes.
        /// </summary>
        public void SetMoveMode(MoveMode mode)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "SetMoveParams >> (mode:{0})", mode);
            //模式参数
            List<Parameter>[] modeparam = new List<Parameter>[4];
            for (int i = 0; i < 4; i++)
            {
                modeparam[i] = new List<Parameter>();
            }
            //move参数
            Branch cmdp = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetBranch("ECS.WS");
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_X", mode.ToString())).GetParameters("", modeparam[(int)Axis.X]);
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Y", mode.ToString())).GetParameters("", modeparam[(int)Axis.Y]);
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Rz", mode.ToString())).GetParameters("", modeparam[(int)Axis.Rz]);
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Z", mode.ToString())).GetParameters("", modeparam[(int)Axis.Z]);
            // Move parameters are appended to the same lists as the control parameters, so each
            // axis list holds its control entries first and its move entries after.
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.X", mode.ToString())).GetParameters("", modeparam[(int)Axis.X]);
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Y", mode.ToString())).GetParameters("", modeparam[(int)Axis.Y]);
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Rz", mode.ToString())).GetParameters("", modeparam[(int)Axis.Rz]);
            cmdp.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Z", mode.ToString())).GetParameters("", modeparam[(int)Axis.Z]);
            // The parameter count is taken from the Y list. Any axis list shorter than Y throws at
            // modeparam[j][i].
            for (int i = 0; i < modeparam[0].Count(); i++)
            {
                string name = modeparam[0][i].Name; double[] value = new double[4]; value[0] = 0; value[1] = 0; value[2] = 0; value[3] = 0;
                for (int j = 0; j < 4; j++)
                {
                    // Because && binds tighter than ||, Reset mode sets every slot of every
                    // parameter to 100, while SingleAxisAbsolute sets slots 1 and 0 to 100 only
                    // for "VEL".
                    if (mode == MoveMode.Reset || mode == MoveMode.SingleAxisAbsolute && j == 1 && name.Equals("VEL"))
                    {
                        value[j] = 100;
                        continue;
                    }
                    if (mode == MoveMode.Reset || mode == MoveMode.SingleAxisAbsolute && j == 0 && name.Equals("VEL"))
                    {
                        value[j] = 100;
                        continue;
                    }
                    // double.Parse uses the current culture and throws FormatException on
                    // non-numeric text or ArgumentNullException on a null value.
                    value[j] = double.Parse(modeparam[j][i].Value);
                }

            }
        }

        public void EnableFocusOnTheFly()
        {

        }

        public void DisableFocusOnTheFly()
        {

        }

        /// <summary>
        /// Returns at once whatever wait and waitMillSeconds ask for.
        /// </summary>
        public void ExecuteBuffer(int bufferNo, int waitMillSeconds, bool wait = true, string label = null)
        {

        }

        public void LightTowerClearAlarm()
        {

        }

        /// <summary>
        /// Signal changes are ignored, so no tower state is kept for later reads.
        /// </summary>
        public void LightTowerChangeSignal(LightTowerSignal signal, SignalStatus state)
        {

        }
    }
}
