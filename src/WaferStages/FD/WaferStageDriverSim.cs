/*
 * Simulates the wafer stage driver in memory, so higher layers can run without motion hardware.
 * Axis moves write four position fields at once. GetStatus, AxisFeedBackPosition and
 * AxisReferencePosition read those fields back, so set, actual and reference positions always
 * match. A separate wafer-state field is driven by Initialize, Terminate, the load and unload
 * calls and the two-parameter OrientationAndStress, and GetStatus turns it into wafer presence
 * flags. Most other interface members do nothing or return fixed values, and a few block the
 * calling thread with Thread.Sleep to stand in for measurement time.
 */
using TALTALOR.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

using TALTALOR.Common.Equipment;
using TALTALOR.Common.Exceptions;
using Cimetrix.CimControlFramework.Configuration;
using Cimetrix.Library;

namespace TALTALOR.Peripheral.Norlerio.WaferStages.FD
{
    public class WaferStageDriverSim : WaferStageDriverInterface
    {
        /// <summary>
        /// Simulated wafer location. It is written by Initialize, Terminate, the load and unload
        /// methods and the two-parameter OrientationAndStress, and read by GetStatus and
        /// PrepareLoad.
        /// </summary>
        public enum StageStatus
        {
            Nosense = 0,
            OnTopPin = 1,
            OnTheStage = 2,
            OnLowPin = 3,
            OnTopAndLowPin = 4,
            NoWafer = 5,
            InTesting = 6,
            Init = 7
        }



        /// <summary>
        /// Starts as Nosense, which GetStatus reports as no wafer until Initialize or a load call
        /// changes it.
        /// </summary>
        private StageStatus mSimulationStatus = StageStatus.Nosense;
        /// <summary>
        /// Current simulated position per axis. A move writes these directly, with no travel time,
        /// no limits and no effect from velocity.
        /// </summary>
        private double mXPosition = 0.0;
        private double mYPosition = 0.0;
        private double mRzPosition = 0.0;
        private double mZPosition = 0.0;

        /// <summary>
        /// Stored by AxisSetVelocity and echoed by AxisGetVelocity and GetStatus; they never change
        /// any position.
        /// </summary>
        private double mXVelocity = 0.0;
        private double mYVelocity = 0.0;
        private double mRzVelocity = 0.0;
        private double mZVelocity = 0.0;


        private double mSetPosition = 0.0;

        public void AxisDisable(Axis ax)
        {
            return;
        }

        public void AxisEnable(Axis ax)
        {
            return;
        }

        /// <summary>
        /// Returns the stored position, so feedback equals the last commanded target. An axis other
        /// than X, Y, Rz or Z gives 0.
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
                return 0.0;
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
                return 0.0;
        }

        public void AxisHome(Axis ax)
        {
            return;
        }

        /// <summary>
        /// Absolute move: the position changes at once. An axis other than the four known ones is
        /// ignored silently.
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
        /// A relative move adds to the stored value; for example, X at 5.0 moved by -2.0 reads back
        /// 3.0.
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

        public void ConnectServer(string connectstr)
        {
            return;
        }

        public void DisconnectServer()
        {
            return;
        }

        public void DownloadMC(Branch mcBranch)
        {
            return;
        }

        /// <summary>
        /// Builds a fresh status snapshot on each call, filled only from the simulated fields and
        /// fixed values.
        /// </summary>
        public WaferStageStatus GetStatus()
        {
            WaferStageStatus status = new WaferStageStatus();
            // Slot order is Y=0, Rz=1, X=2, Z=3, the same order SetMoveMode uses for its per-axis
            // parameter lists, so consumers must read each axis from that slot.
            status.AxisSt = new AxisStatus[] {new AxisStatus(), new AxisStatus(), new AxisStatus(), new AxisStatus()};

            //X
            status.AxisSt[2].ActualPosition = mXPosition;
            status.AxisSt[2].Enable = true;
            // The set position mirrors the actual position because simulated moves complete
            // instantly.
            status.AxisSt[2].SetPosition = mXPosition;
            status.AxisSt[2].Velocity = mXVelocity;

            //Y
            status.AxisSt[0].ActualPosition = mYPosition;
            status.AxisSt[0].Enable = true;
            status.AxisSt[0].SetPosition = mYPosition;
            status.AxisSt[0].Velocity = mYVelocity;

            //Rz
            status.AxisSt[1].ActualPosition = mRzPosition;
            status.AxisSt[1].Enable = true;
            status.AxisSt[1].SetPosition = mRzPosition;
            status.AxisSt[1].Velocity = mRzVelocity;

            //Z轴数据读取
            status.AxisSt[3].ActualPosition = mZPosition;
            status.AxisSt[3].Enable = true;
            status.AxisSt[3].SetPosition = mZPosition;
            status.AxisSt[3].Velocity = mZVelocity;



            // Fixed pressure readings; no other call changes them.
            status.ChuckVacuum = -0.6;
            status.FactoryPressure = 1.0;
            status.FactoryVacuum = -0.7;
            // Maps the simulated wafer state onto the three presence flags; Init, NoWafer and
            // any unknown state all report no wafer.
            switch (mSimulationStatus)
            {
                case StageStatus.Init:
                    status.WaferLoadPosExist = false;
                    status.WaferUnLoadPosExist = false;
                    status.WaferOnStage = false;
                    break;
                case StageStatus.InTesting:
                    status.WaferLoadPosExist = false;
                    status.WaferUnLoadPosExist = false;
                    status.WaferOnStage = true;
                    break;
                case StageStatus.NoWafer:
                    status.WaferLoadPosExist = false;
                    status.WaferUnLoadPosExist = false;
                    status.WaferOnStage = false;
                    break;
                case StageStatus.OnLowPin:
                    status.WaferLoadPosExist = true;
                    status.WaferUnLoadPosExist = false;
                    status.WaferOnStage = false;
                    break;
                case StageStatus.OnTheStage:
                    status.WaferLoadPosExist = false;
                    status.WaferUnLoadPosExist = false;
                    status.WaferOnStage = true;
                    break;
                // OnTopAndLowPin reports a wafer at both the load and unload positions.
                // PrepareLoad creates this state when an unloaded wafer is still on the top pins.
                case StageStatus.OnTopAndLowPin:
                    status.WaferLoadPosExist = true;
                    status.WaferUnLoadPosExist = true;
                    status.WaferOnStage = false;
                    break;
                case StageStatus.OnTopPin:
                    status.WaferLoadPosExist = false;
                    status.WaferUnLoadPosExist = true;
                    status.WaferOnStage = false;
                    break;
                default:
                    status.WaferLoadPosExist = false;
                    status.WaferUnLoadPosExist = false;
                    status.WaferOnStage = false;
                    break;
            }
            // Fixed interlock readings: no robot present, both fans on and both doors closed.
            status.RobotExist = false;
            status.LeftFan = true;
            status.RightFan = true;
            status.LeftDoorOpen = false;
            status.RightDoorOpen = false;

            return status;
        }

        /// <summary>
        /// Puts the wafer state back to Init, which GetStatus reports as no wafer. Positions and
        /// velocities are left as they were.
        /// </summary>
        public void Initialize()
        {
            mSimulationStatus = StageStatus.Init;
            return;
        }

        /// <summary>
        /// Each entry moves one axis, and a later entry for the same axis overwrites an earlier
        /// one, so the last entry wins. An empty list changes nothing, and a null list throws
        /// NullReferenceException from foreach.
        /// </summary>
        public void Move2Point(List<MotionParam> param)
        {
            foreach (MotionParam p in param)
            {
                if (p.Ax == Axis.X)
                    mXPosition = p.Pos;
                else if (p.Ax == Axis.Y)
                    mYPosition = p.Pos;
                else if (p.Ax == Axis.Rz)
                    mRzPosition = p.Pos;
                else if (p.Ax == Axis.Z)
                    mZPosition = p.Pos;
            }

            return;
        }

        /// <summary>
        /// Returns the same constant for every register. Only calls made on the class type reach
        /// this method; calls through WaferStageDriverInterface go to the explicit void
        /// ReadInput(InReg) further down.
        /// </summary>
        public double ReadInput(InReg id)
        {
            return 2.45;
        }

        public void SetConfig(MoveMode mode)
        {
            return;
        }

        /// <summary>
        /// Resets only the wafer state, the same as Initialize.
        /// </summary>
        public void Terminate()
        {
            mSimulationStatus = StageStatus.Init;
            return;
        }

        public void WriteOutput(OutReg id, bool value)
        {
            return;
        }

        /// <summary>
        /// Returns the same fields as AxisFeedBackPosition, so reference and feedback never differ
        /// in simulation.
        /// </summary>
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
                return 0.0;
        }


        public double ReadInput(byte id)
        {
            return 0.5;
        }

        public void WriteOutput(byte id, byte bitid, bool value)
        {
            
        }

        public int ReadDigitalInput(byte id)
        {
            return 100;
        }
        /// <summary>
        /// If a wafer is still on the top pins (OnTopPin), the state becomes OnTopAndLowPin. Every
        /// other state, even OnTheStage, becomes OnLowPin.
        /// </summary>
        public void PrepareLoad()
        {
            if (mSimulationStatus == StageStatus.OnTopPin)
            {
                Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "", "在未下片情况下执行了PrepareLoad，状态已改为OnTopAndLowPin(3)");
                mSimulationStatus = StageStatus.OnTopAndLowPin;
            }
            else
            {
                Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "", "在无片情况下执行了PrepareLoad，状态已改为OnLowPin(2)");
                mSimulationStatus = StageStatus.OnLowPin;
            }
        }
        /// <summary>
        /// Puts the wafer on the stage whatever the previous state was; no precondition is checked.
        /// </summary>
        public void Load()
        {
            Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "", "执行了Load，状态已改为OnTheStage(4)");
            mSimulationStatus = StageStatus.OnTheStage;
        }

        /// <summary>
        /// Waits 500 ms on the calling thread before moving the wafer to the top pins.
        /// </summary>
        public void PrepareUnLoad()
        {
            System.Threading.Thread.Sleep(500);
            Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "", "执行了PrepareUnLoad，状态已改为OnTopPin(1)");
            mSimulationStatus = StageStatus.OnTopPin;
        }
        public void UnLoad()
        {
            Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "", "执行了UnLoad，状态已改为NoWafer(0)");
            mSimulationStatus = StageStatus.NoWafer;
        }

        /// <summary>
        /// Goes straight to OnTheStage without passing through OnLowPin. The returned value is a
        /// fixed constant.
        /// </summary>
        public double AutoLoad(){
            Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "", "执行了AutoLoad，状态已改为OnTheStage(4)");
            mSimulationStatus = StageStatus.OnTheStage;
            return -100;
        }

        /// <summary>
        /// Sets the wafer state straight to NoWafer, with no pin state in between.
        /// </summary>
        public void AutoUnLoad(){
            Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "", "执行了AutoUnLoad，状态已改为NoWafer(0)");
            mSimulationStatus = StageStatus.NoWafer;
        }

        public void GripperOpen()
        {
        }

        public void GripperClose()
        {
        }

        /// <summary>
        /// Only blocks the caller for 200 ms; no mode is stored.
        /// </summary>
        public void ProcessesRepeatabilityModeSet(bool check)
        {
            System.Threading.Thread.Sleep(200);
        }

        /// <summary>
        /// 用于晶向与应力
        /// </summary>
        public double OrientationAndStress(string label, bool needNotchToZeroRz=false)
        {
            // Any label, not just Stress or Orientation, switches the state to InTesting, which
            // GetStatus reports as a wafer on the stage.
            mSimulationStatus = StageStatus.InTesting;
           
            if (label == "Stress")//应力
            {
                TALTALOR.Common.Logging.Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "Debug-WSDriver", "OrientationAndStress--[Stress] ---<<<");
                // Blocks the calling thread for about 30 seconds to stand in for a stress scan.
                System.Threading.Thread.Sleep(30050);
            }
            else if (label == "Orientation")
            {
                TALTALOR.Common.Logging.Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "Debug-WSDriver", "OrientationAndStress--[Orientation] ---<<<");
            }

            return 0.0;
        }

        public void EdgeAcq()
        {
            return;
        }

        public WaferStageStatus ReadSensorValue()
        {
 	        WaferStageStatus status = new WaferStageStatus();

            return status;
        }

        public void JogRz(Axis ax, double velocity)
        {
            
        }

        public void StopAxisMove(Axis ax)
        {
            
        }

        public WaferStageStatus GetInterLockStatus()
        {
           WaferStageStatus status = new WaferStageStatus();

           return status;
        }

        public WaferStageStatus GetWaferStatus()
        {
            WaferStageStatus status = new WaferStageStatus();
            return status;
        }

        public void JogZ(Axis ax, double velocity, double Destination)
        {

        }


        /// <summary>
        /// The motion parameters, start position, interval and last point are only logged. The
        /// result is synthetic data appended to the caller's lists.
        /// </summary>
        public void StressMeasure(List<MotionParam> Params, double StartPos, double interval,double lastPoint, ref int startRz, ref List<double> rzRecord, ref List<double> fsRecord)
        {

            TALTALOR.Common.Logging.Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "Debug-WSDriver", string.Format("StressMeasure--StartPos = {0}, interval = {1}, lastPoint = {2} ---<<<",StartPos, interval, lastPoint));
            // With one string argument, C# overload resolution prefers
            // OrientationAndStress(string) over the overload whose bool parameter would need its
            // default. So this call sleeps 15 s, returns 1 and leaves the wafer state unchanged.
            OrientationAndStress("Stress");

            // Appends 2500 samples to whatever the lists already hold. Sample i has Rz -10*i and
            // value 0.00025*i; for example, i=2499 gives -24990 and 0.62475. Null lists throw
            // NullReferenceException on Add.
            for (int i = 0; i < 2500; i++)
            {
                rzRecord.Add(-i * 10);
                fsRecord.Add(i * 0.00025);
            }
            // The reported start value equals the number of samples just appended.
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
            WaferStageStatus status = new WaferStageStatus();
            return status;
        }


        public WaferStageStatus GetWaferStatusWithoutMove()
        {
            WaferStageStatus status = new WaferStageStatus();
            return status;
        }
        public WaferStageStatus GetWaferExchangeStatus(ExchangeStatus status)
        {
            WaferStageStatus sd = new WaferStageStatus();
            return sd;
        }
        /// <summary>
        /// Returns a boxed int, a boxed double or a new zero-filled ten-element double array,
        /// depending on the variable type. The index and buffer arguments are ignored. A type not
        /// listed returns null, which the log line formats as an empty value.
        /// </summary>
        public object ReadVariable(WSVariableType variableType, int startIndex, int endIndex,int bufferID)
        {
            object returnValue = null;
            switch (variableType)
            {
                case WSVariableType.BUFFER_STATUS:
                    returnValue = (int)0;
                    break;
                case WSVariableType.INSIDE_BUFFER_STATUS:
                    returnValue = (int)0;
                    break;
                case WSVariableType.LASER_HEAD_X:
                    returnValue = (double)0;
                    break;
                case WSVariableType.LASER_HEAD_Y:
                    returnValue = (double)0;
                    break;
                case WSVariableType.SERVER_SAMPLE_SIZE:
                    returnValue = (int)1000;
                    break;
                case WSVariableType.SMALL_ANGLE_DETECTION:
                    returnValue = (int)0;
                    break;
                case WSVariableType.SMALL_ANGLE_POS:
                    returnValue = (int)0;
                    break;
                case WSVariableType.SMALL_ANGLE_POS_INDEX:
                    returnValue = (int)0;
                    break;
                case WSVariableType.SMALL_ANGLE_POS_COUNT:
                    returnValue = (int)0;
                    break;
                case WSVariableType.SMALL_ANGLE_POS_RAW_DATA:
                    returnValue =new double[10];
                    break;
                case WSVariableType.GOOD_NOTCH:
                    returnValue = (int)10;
                    break;
                case WSVariableType.NOTCH_ANGLE_ARRY:
                    returnValue =new double[10];
                    break;
                case WSVariableType.NOTCH_ANGLE_POS:
                    returnValue = (int)0;
                    break;
            }
            Log.WriteIfEnabled(Common.Logging.LogCategory.Simulation, "WSSimulate", string.Format("ReadVariable result = {0}", returnValue));
            return returnValue;
        }
        public void WriteVariable(WSVariableType variableType, object variableValue, int startIndex,
            int endIndex,int bufferID)
        {
 
        }

        /// <summary>
        /// Explicit interface implementation. Callers holding a WaferStageDriverInterface reference
        /// reach this empty method, not the public ReadInput(InReg) that returns a value.
        /// </summary>
        void WaferStageDriverInterface.ReadInput(InReg id)
        {
            
        }

        public int ReadDigitalInput(byte id, byte bitID)
        {
            return 1;
        }

        /// <summary>
        /// Chosen whenever only a label is passed. Stress blocks for 15 s, and unlike the
        /// two-parameter overload this one never changes the wafer state.
        /// </summary>
        public double OrientationAndStress(string label)
        {
            if (label == "Stress")//应力
            {
                System.Threading.Thread.Sleep(15000);
            }
            return 1;
        }

        /// <summary>
        /// Reads per-axis parameters for the given mode from the ECS.WS configuration branch. The
        /// mode's ToString() is part of every branch path, so each mode needs its own ctrl_params
        /// and move_params branches.
        /// </summary>
        public void SetMoveMode(MoveMode mode)
        {
            Log.WriteIfEnabled(Common.Logging.LogCategory.WaferStage, "WaferStage", "SetMoveParams >> (mode:{0})", mode);
            // One list per axis, in the order Y=0, Rz=1, X=2, Z=3, matching GetStatus.
            List<Parameter>[] mvParams = new List<Parameter>[4];
            for (int i = 0; i < 4; ++i)
            {
                mvParams[i] = new List<Parameter>();
            }
            // Control parameters and move parameters are appended to the same list for each axis,
            // so each list holds the control entries followed by the move entries.
            Branch branch = (Branch)ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetBranch("ECS.WS");
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_" + mode.ToString() + "_Mode.ws_enc_X")).GetParameters("", mvParams[2]);
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_" + mode.ToString() + "_Mode.ws_enc_Y")).GetParameters("", mvParams[0]);
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_" + mode.ToString() + "_Mode.ws_enc_Rz")).GetParameters("", mvParams[1]);
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_" + mode.ToString() + "_Mode.ws_enc_Z")).GetParameters("", mvParams[3]);
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_" + mode.ToString() + "_Mode.X")).GetParameters("", mvParams[2]);
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_" + mode.ToString() + "_Mode.Y")).GetParameters("", mvParams[0]);
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_" + mode.ToString() + "_Mode.Rz")).GetParameters("", mvParams[1]);
            ((Branch)branch.FindBranch("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_" + mode.ToString() + "_Mode.Z")).GetParameters("", mvParams[3]);
            // The Y list sets the row count. The other three lists must hold their entries in the
            // same order and have at least as many, or the indexer throws
            // ArgumentOutOfRangeException.
            for (int i = 0; mvParams[0].ToList().Count > i; ++i)
            {
                string name = mvParams[0][i].Name;
                double[] array = new double[4];
                for (int j = 0; j < 4; j++)
                {
                    // Because && binds tighter than ||, Search_ZeroPos forces 100 for every axis
                    // and parameter. Repeatability forces 100 only for the VEL row of Y (j=0) and
                    // Rz (j=1).
                    if (mode == MoveMode.Search_ZeroPos || mode == MoveMode.Repeatability && j == 1 && name.Equals("VEL"))
                    {
                        array[j] = 100.0;
                        continue;
                    }
                    if (mode == MoveMode.Search_ZeroPos || mode == MoveMode.Repeatability && j == 0 && name.Equals("VEL"))
                    {
                        array[j] = 100.0;
                        continue;
                    }
                    // All other values are parsed from the configuration text, and a non-numeric
                    // value makes double.Parse throw FormatException.
                    array[j] = double.Parse(mvParams[j][i].Value);
                }
            }
        }

        public void EnableFocusOnTheFly()
        {
           
        }

        public void DisableFocusOnTheFly()
        {
            
        }

        public void ExecuteBuffer(int bufferNo, int waitMillSeconds, bool wait=true, string label = null)
        {
            
        }

        /// <summary>
        /// 安全光柱放灯复位
        /// </summary>
        public void LightTowerClearAlarm()
        {
            
        }

        /// <summary>
        /// 安全光柱放灯改变状态
        /// </summary>
        /// <param name="signal">Red,Yellow,Green,Buzzer</param>
        /// <param name="state">On, Off</param>
        public void LightTowerChangeSignal(Common.Equipment.LightTowerSignal signal, Common.Equipment.SignalStatus state)
        {
            
        }

    }
}
