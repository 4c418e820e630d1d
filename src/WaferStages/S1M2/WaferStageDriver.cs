/*
 * Drives a four-axis wafer stage through one ACS SPiiPlus controller channel. It connects over TCP
 * and loads axis limits and per-mode motion parameters from the Cimetrix configuration tree. It
 * runs controller program buffers for initialization, orientation, stress scans and edge
 * acquisition, and issues absolute, relative, jog and multi-axis moves. Wafer presence, gripper
 * state, exchange pins, fans, doors and regulators are read from controller analog and digital
 * words, and outputs are changed by read-modify-write of a whole output word. Rz is kept in the
 * (-360, 0] band by routing targets as short relative moves and rebasing feedback after Rz motion.
 * ConnectServer must come before any channel call, and DownloadMC, directly or through Initialize,
 * before moves or SetMoveMode.
 */
using ACS.SPiiPlusNET;
using TALTALOR.Common.Base;
using TALTALOR.Common.Equipment;
using TALTALOR.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Axis = TALTALOR.Common.Equipment.Axis;

namespace TALTALOR.Peripheral.Norlerio.WaferStages.S1M2
{
    public class WaferStageDriver : WaferStageDriverInterface
    {
        /// <summary>
        /// Per-axis travel limits indexed by (int)Axis, filled from lower_boundary and
        /// upper_boundary in DownloadMC. Every absolute and relative move is checked against these
        /// Min and Max values before it is sent to the controller.
        /// </summary>
        private Range[] mAxisRange;
        /// <summary>
        /// Maps the stage's Axis values to controller axes 0..3 by index; the fifth entry,
        /// ACSC_NONE, is never reached by the 0..3 loops used here.
        /// </summary>
        private ACS.SPiiPlusNET.Axis[] mAX;
        /// <summary>
        /// Single controller channel shared by every method; it is created in the constructor and
        /// only usable after ConnectServer has opened it.
        /// </summary>
        private Api mChannel;
        /// <summary>
        /// Configuration branch read by DownloadMC, SetMoveMode and GetPositionAndGripperSensor; it
        /// is replaced both by DownloadMC and by GetMoveParams, and both callers here pass or fetch
        /// the ECS.WS branch.
        /// </summary>
        private Cimetrix.CimControlFramework.Configuration.Branch mMcBranch;
        /// <summary>
        /// Serializes LightTowerChangeSignal calls so the paired steady and blink bits of one
        /// signal are changed together; no other method takes this lock.
        /// </summary>
        private object mLock = new object();
        private string mSource = "WaferStageDriver";

        public bool mWaferExist = false;
        public bool mCheck;
        /// <summary>
        /// Calibration constants applied in GetSafeStatus: vacuum readings become (offset - raw) /
        /// factor and pressure readings become (raw - offset) / factor.
        /// </summary>
        public double mVacuumOffset = 0;
        public double mVacuumFactor = 0;
        public double mFactoryPressureFactor = 0;
        public double mFactoryPressureOffset = 0;

        /// <summary>
        /// Learned chuck vacuum reading with a wafer held. It stays zero until JudgeVacuumOnState
        /// records a reading between the close and open limits; once nonzero it replaces
        /// mVacuumOpenValueLimit as the base of the wafer-present threshold.
        /// </summary>
        public double mVacuumOpenValue = 0;
        public double mVacuumOpenValueLimit = 0;
        public double mVacuumCloseValueLimit = 0;
        /// <summary>
        /// Margin added to the learned open value: the threshold becomes mVacuumOpenValue * (1 +
        /// this), so with 1000 and the default 0.2 it is 1200.
        /// </summary>
        public double mVacuumOpenWithWaferIncreasePercent = 0;

        private double mTargradZHigh = 0.005;
        private double mTargradZNormal = 0.0015;
        private double mRzNotchToZeroOffset = 0.0;
        /// <summary>
        /// Extra milliseconds slept after driving the gripper outputs, before the 100 ms polling
        /// loops in GripperClose and GripperOpen start.
        /// </summary>
        private int mWaitGripperCloseTime = 0;
        private int mWaitGripperOpenTime = 0;

        private Stopwatch mAutoLoadUseTime = new Stopwatch();
        private Stopwatch mPrepareLoadUseTime = new Stopwatch();
        private Stopwatch mAutoUnLoadUseTime = new Stopwatch();
        private Stopwatch mPrepareUnLoadUseTime = new Stopwatch();
        private Stopwatch mFirstOrientationUseTime = new Stopwatch();
        private Stopwatch mSecondOrientationUseTime = new Stopwatch();
        private Stopwatch mTotalOrientationUseTime = new Stopwatch();
        private Stopwatch mWaferExchangeUseTime = new Stopwatch();
        /// <summary>
        /// Controller buffer used by OrientationAndStress for both the Orientation and Stress
        /// labels.
        /// </summary>
        private int mACSPLCenteringAndOrientationBufferNo = 2;


        /// <summary>
        /// Y-axis stress motion values filled by GetMoveParams; mYVEL is then overwritten by
        /// CalcStartPositionOffSet and fed into SetMoveMode for the stress modes.
        /// </summary>
        double mYVEL = 0;
        double mYACC = 0;
        double mYDEC = 0;
        double mYJERK = 0;
        double mYKDEC = 0;

        /// <summary>
        /// Rz-axis counterparts of the Y values above; mRzVEL is also overwritten by
        /// CalcStartPositionOffSet and passed to SetStressParams by StressMeasure.
        /// </summary>
        double mRzVEL = 0;
        double mRzACC = 0;
        double mRzDEC = 0;
        double mRzJERK = 0;
        double mRzKDEC = 0;

        /// <summary>
        /// Reads every tunable from configuration with the shown defaults, then builds the range
        /// and axis tables and the controller API object. Any COM or ACS failure here is logged and
        /// rethrown by ErorMsg, so the object is never returned half built.
        /// </summary>
        public WaferStageDriver()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Constructor --->>>");

            // Each GetParameterValue call returns the second argument when the key is absent, so
            // the literal values are the working defaults (for example a 500 raw close limit and a
            // 1200 raw open limit).
            mCheck = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.Check", true);
            mVacuumOffset = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("System.Vacuum.offset", 388.0);
            mVacuumFactor = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("System.Vacuum.factor", 15.6);
            mFactoryPressureFactor = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("System.Pressure.factor", 17.0);
            mFactoryPressureOffset = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("System.Pressure.offset", 395.0);
            mVacuumOpenValueLimit = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.vacuum_open_value", 1200.0);
            mVacuumCloseValueLimit = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.vacuum_close_value", 500.0);
            mVacuumOpenWithWaferIncreasePercent = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.vacuum_open_increase_percent", 0.2);
            mRzNotchToZeroOffset = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.RzNotchToZeroOffset", -68.0656);
            mTargradZNormal = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.TargradZNormal", 0.002);
            mTargradZHigh = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.TargradZHigh", 0.005);
            mWaitGripperCloseTime = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.WaitGripperCloseTime", 0);
            mWaitGripperOpenTime = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.WaitGripperOpenTime", 0);
            try
            {
                // Four ranges, one per stage axis, must exist before DownloadMC assigns Min and
                // Max into them.
                mAxisRange = new Range[4] { new Range(), new Range(), new Range(), new Range() };

                mAX = new ACS.SPiiPlusNET.Axis[5] {
                   ACS.SPiiPlusNET.Axis.ACSC_AXIS_0,
                   ACS.SPiiPlusNET.Axis.ACSC_AXIS_1,
                   ACS.SPiiPlusNET.Axis.ACSC_AXIS_2,
                   ACS.SPiiPlusNET.Axis.ACSC_AXIS_3,
                   ACS.SPiiPlusNET.Axis.ACSC_NONE,
                };

                mChannel = new Api();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ErorMsg(ex);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }

            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Constructor ---<<<");
        }

        /// <summary>
        /// Opens the TCP link to the controller at the given address on the fixed port 701; a
        /// failed open is logged and rethrown.
        /// </summary>
        public void ConnectServer(string connectstr)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Connect --->>>");
            try
            {
                int port = 701;
                mChannel.OpenCommEthernetTCP(connectstr, port);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Connect ---<<<");
        }

        public void DisconnectServer()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Disconnect --->>>");
            try
            {
                mChannel.CloseComm();
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Disconnect ---<<<");
        }

        /// <summary>
        /// Stores the branch, loads each axis's travel limits from it, then pushes the Common move
        /// mode to the controller. Any failure, including a missing branch or unparsable number, is
        /// logged and rethrown.
        /// </summary>
        public void DownloadMC(Cimetrix.CimControlFramework.Configuration.Branch mcBranch)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "DownloadMC --->>>");
            this.mMcBranch = mcBranch;

            try
            {

                // Walks the Axis enum from Y up to Z, so every axis value between those two gets a
                // range; the branch name is built from the axis name, e.g. ...axis_range.Rz.
                for (Axis axis = Axis.Y; axis <= Axis.Z; axis++)
                {
                    mAxisRange[(int)axis].Min =
                         double.Parse(mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.axis_range.{0}", axis.ToString())).GetParameter("lower_boundary").Value);
                    mAxisRange[(int)axis].Max =
                         double.Parse(mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.axis_range.{0}", axis.ToString())).GetParameter("upper_boundary").Value);
                }
                // Needs mMcBranch already set, which is why the ranges and branch are stored
                // first.
                SetMoveMode(MoveMode.Common);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ErorMsg(ex);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "DownloadMC ---<<<");
        }

        /// <summary>
        /// Brings the stage to a known state: stops buffers 1 to 9, reloads limits and Common mode,
        /// grips any wafer with vacuum, then runs the controller setup buffers in a fixed order. On
        /// failure all buffers are stopped again before the exception is rethrown.
        /// </summary>
        public void Initialize()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Initialize --->>>");
            try
            {
                // Stopping buffers first keeps a program left running from a previous session from
                // fighting the setup buffers started below.
                StopAllBuffer();

                var wsEnableBranch = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService, Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetBranch("ECS.WS");

                DownloadMC(wsEnableBranch);

                // Open Wafer Vacuum
                TurnVacuumOpen();
                System.Threading.Thread.Sleep(400);
                // Log if wafer on stage
                string message = null;
                // Presence only produces a warning here; JudgeWaferExistOnStage may also learn
                // mVacuumOpenValue and close the vacuum when no wafer is found.
                if (JudgeWaferExistOnStage())
                {
                    message += string.Format("Message:Wafer On Stage. \n");
                    message += string.Format("Message:The value of vacuum is {0}.\n", GetChuckVacuumValue().ToString());
                    message += string.Format("Message:The value of vacuum without wafer is {0}.\n", mVacuumCloseValueLimit.ToString());
                    Log.WriteIfEnabled(LogCategory.Warning, mSource, message);
                }

                // Buffers run one at a time, each waiting for its program to end: 9 for up to 10
                // s, 6 for up to 300 s, then 3 and 4 for up to 50 s each; ExecuteBuffer rethrows
                // on timeout so later buffers do not start.
                ExecuteBuffer(9, 10000);
                ExecuteBuffer(6, 300000);

                ExecuteBuffer(3, 50000);
                ExecuteBuffer(4, 50000);

                mChannel.CloseLogFile();
                mChannel.CloseHistoryBuffer();
                mChannel.CloseMessageBuffer();
            }
            catch (ACSException ex)
            {
                StopAllBuffer();
                ErorMsg(ex);

            }
            catch (Exception ex)
            {
                StopAllBuffer();
                ErorMsg(ex);

            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Initialize ---<<<");
        }

        /// <summary>
        /// Disables all motors, waits up to 5 s per axis for each of the four to report disabled,
        /// then stops buffers 1 to 9.
        /// </summary>
        public void Terminate()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Terminate --->>>");
            try
            {
                int timeout = 5000;

                mChannel.DisableAll();
                for (int i = 0; i < 4; i++)
                {
                    mChannel.WaitMotorEnabled(mAX[i], 0, timeout);
                }

                StopAllBuffer();
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Terminate ---<<<");
        }

        /// <summary>
        /// Combines the no-motion status with exchange pin readings taken by
        /// GetPositionAndGripperSensor(true), which may lower Z to read the pins and then return
        /// it.
        /// </summary>
        public WaferStageStatus GetStatus()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GetStatus --->>>");
            WaferStageStatus status = new WaferStageStatus();
            try
            {
                status = GetWaferStatusWithoutMove();

                WaferStageStatus position = new WaferStageStatus();
                // Only the two pin flags are taken from this second reading; gripper state and
                // everything else come from the first.
                position = GetPositionAndGripperSensor(true);
                status.WaferLoadPosExist = position.WaferLoadPosExist;
                status.WaferUnLoadPosExist = position.WaferUnLoadPosExist;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ErorMsg(ex);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }

            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GetStatus ---<<< ");
            return status;
        }

        /// <summary>
        /// Samples digital input word 1 once and decodes fans, door acknowledgements, robot
        /// presence and coolant leak from its bits, then adds converted vacuum and pressure
        /// readings and the gripper and pin state without moving any axis.
        /// </summary>
        public WaferStageStatus GetSafeStatus()
        {
            WaferStageStatus status = new WaferStageStatus();
            try
            {
                // One read feeds all bit tests below, so every flag reflects the same instant.
                int inputData = ReadDigitalInput(1);
                int bitdata = 0x000C;  // LeftFan 2, RightFan 3       0000 0000 0000 1100
                int bitValue = bitdata & inputData;
                // Masked value 0x0004 sets only the left fan; when neither bit is set the default
                // case leaves both fields as WaferStageStatus initialises them.
                switch (bitValue)
                {
                    case 0x0004:
                        status.LeftFan = true;
                        status.RightFan = false;
                        break;
                    case 0x0008:
                        status.LeftFan = false;
                        status.RightFan = true;
                        break;
                    case 0x000C:
                        status.LeftFan = true;
                        status.RightFan = true;
                        break;
                    default:
                        break;
                }

                bitdata = 0x0030;   // LeftDoorCloseAck 4 , RightDoorCloseAck 5    0000 0000 0011 0000
                bitValue = bitdata & inputData;
                switch (bitValue)
                {
                    case 0x0010:
                        status.LeftDoorOpen = true;
                        status.RightDoorOpen = false;
                        break;
                    case 0x0020:
                        status.LeftDoorOpen = false;
                        status.RightDoorOpen = true;
                        break;
                    case 0x0030:
                        status.LeftDoorOpen = true;
                        status.RightDoorOpen = true;
                        break;
                    default:
                        break;
                }

                bitdata = 0x1000;   // H201_Extra_2  12 RobotExist                 0001 0000 0000 0000
                bitValue = bitdata & inputData;
                // This bit is active low: set means no robot, clear means robot present.
                if (bitValue == 0x1000)
                    status.RobotExist = false;
                else
                    status.RobotExist = true;

                bitdata = 0x4000;    // H201_Extra_4  14  Pcw_leak                 0100 0000 0000 0000
                bitValue = bitdata & inputData;
                // Active low like the robot bit: a set bit reports no leak.
                if (bitValue == 0x4000)
                    status.PCWLeak = false;
                else
                    status.PCWLeak = true;

                double vacuumValue = GetChuckVacuumValue();
                // With defaults 388 and 15.6, a raw reading of 232 gives (388 - 232) / 15.6 = 10.
                status.ChuckVacuum = (mVacuumOffset - vacuumValue) / mVacuumFactor; //Vacuum unit to mmHg

                double vacuumvalue = GetFactoryVacuumValue();
                status.FactoryVacuum = (mVacuumOffset - vacuumvalue) / mVacuumFactor; //Vacuum unit to mmHg

                double pressurevalue = GetFactoryPressureValue();
                // With defaults 395 and 17, a raw reading of 412 gives (412 - 395) / 17 = 1.
                status.FactoryPressure = (pressurevalue - mFactoryPressureOffset) / mFactoryPressureFactor; //Pressure unit to bar

                WaferStageStatus position = new WaferStageStatus();
                // Passing false keeps the Z axis still; only the gripper word and pin bits are
                // read.
                position = GetPositionAndGripperSensor(false);
                status.GripperClose = position.GripperClose;
                status.WaferLoadPosExist = position.WaferLoadPosExist;
                status.WaferUnLoadPosExist = position.WaferUnLoadPosExist;

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ErorMsg(ex);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }

            return status;
        }

        /// <summary>
        /// Builds a full status snapshot: wafer presence, per-axis enable, reference and feedback
        /// position and velocity for axes 0 to 3, plus everything GetSafeStatus reports. No axis
        /// moves, though the presence check can open or close the chuck vacuum.
        /// </summary>
        public WaferStageStatus GetWaferStatusWithoutMove()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GetWaferStatusWithoutMove --->>>");
            WaferStageStatus status = new WaferStageStatus();
            try
            {
                // May switch the vacuum on and poll it, so this call can take up to the configured
                // load polling time.
                status.WaferOnStage = JudgeWaferExistOnStage();

                for (int i = 0; i < 4; i++)
                {
                    status.AxisSt[i].Enable = Convert.ToBoolean(mChannel.GetMotorState(mAX[i]) & MotorStates.ACSC_MST_ENABLE);
                    status.AxisSt[i].SetPosition = mChannel.GetRPosition(mAX[i]);
                    status.AxisSt[i].ActualPosition = mChannel.GetFPosition(mAX[i]);
                    status.AxisSt[i].Velocity = mChannel.GetVelocity(mAX[i]);
                }

                // PCWLeak is not copied from the safe status, so it keeps the WaferStageStatus
                // default in this snapshot.
                WaferStageStatus safe = GetSafeStatus();
                status.LeftFan = safe.LeftFan;
                status.RightFan = safe.RightFan;
                status.LeftDoorOpen = safe.LeftDoorOpen;
                status.RightDoorOpen = safe.RightDoorOpen;
                status.RobotExist = safe.RobotExist;
                status.ChuckVacuum = safe.ChuckVacuum;
                status.FactoryVacuum = safe.FactoryVacuum;
                status.FactoryPressure = safe.FactoryPressure;

                status.GripperClose = safe.GripperClose;
                status.WaferLoadPosExist = safe.WaferLoadPosExist;
                status.WaferUnLoadPosExist = safe.WaferUnLoadPosExist;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ErorMsg(ex);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GetWaferStatusWithoutMove ---<<< ");
            return status;
        }

        /// <summary>
        /// Picks the check that suits the exchange step: the safe I/O snapshot for prepare, load
        /// and unload, and a vacuum-based presence test for the ID and device steps.
        /// </summary>
        public WaferStageStatus GetWaferExchangeStatus(ExchangeStatus status)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GetWaferStatusWithoutMove --->>>");
            WaferStageStatus stageStatus = new WaferStageStatus();
            try
            {
                switch (status)
                {
                    case ExchangeStatus.Prepare:
                    case ExchangeStatus.WaferLoad:
                    case ExchangeStatus.WaferUnload:
                        stageStatus = GetSafeStatus();
                        break;
                    case ExchangeStatus.WaferLoadId:
                        // Uses the open-vacuum presence test, which can open the vacuum and close
                        // it again when nothing seals.
                        stageStatus.WaferOnStage = JudgeWaferExistOnStage();
                        break;
                    case ExchangeStatus.WaferDeviceUnload:
                        // The unload test succeeds when vacuum drops below the close limit, so
                        // success is reported as no wafer on stage.
                        stageStatus.WaferOnStage = !JudgeWaferUnloadSuccessIM();
                        break;
                    case ExchangeStatus.WaferDeviceLoad:
                        // Tests for vacuum dropping below the open threshold instead of the close
                        // limit, and again inverts the result into WaferOnStage.
                        stageStatus.WaferOnStage = !JudgeWaferUnloadSuccessSS();
                        break;
                    default:
                        break;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                ErorMsg(ex);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GetWaferStatusWithoutMove ---<<< ");
            return stageStatus;
        }

        /// <summary>
        /// Starts all requested axis moves without waiting, then waits for each in list order, and
        /// finally waits once more on Z. Non-Rz axes must be enabled and within range; Rz targets
        /// must lie in (-360, 0] and are sent as the shorter relative move.
        /// </summary>
        public void Move2Point(List<MotionParam> Params)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Move2Point >> ()");
            try
            {
                int timeout;

                for (int i = 0; i < Params.Count; i++)
                {
                    ACS.SPiiPlusNET.Axis axisEnum = mAX[(int)Params[i].Ax];

                    // Check Axis State
                    if (Params[i].Ax != Axis.Rz)
                    {
                        // Range and enable checks run only on non-Rz axes; Rz validation comes
                        // from RzRouterStandardize throwing on targets outside (-360, 0].
                        double destination = Params[i].Pos;
                        if (!StatusJudge(Params[i].Ax))
                        {
                            string message = "Message:The status of Axis " + Params[i].Ax.ToString() + " is false .\n";
                            Log.WriteIfEnabled(LogCategory.Error, string.Format("Move2Point-Axis{0}", Params[i].Ax), message);
                            throw new DeviceException(ErrorCode.PARAMETER_INVALID.ToString(), (int)ErrorCode.PARAMETER_INVALID);

                        }
                        // A failed check throws before this axis starts, but axes earlier in the
                        // list have already been commanded and keep moving.
                        if (destination > mAxisRange[(int)Params[i].Ax].Max || destination < mAxisRange[(int)Params[i].Ax].Min)
                        {
                            string message = "Message:The position value is out of range.\n";
                            message += "Message:The range of Axis " + Params[i].Ax.ToString() + " is " + mAxisRange[(int)Params[i].Ax].Min.ToString() + " to " + mAxisRange[(int)axisEnum].Max.ToString() + ".\n";
                            message += "Message:The position user specify is " + destination.ToString() + ".\n";
                            message += "Message:Please check your position entered whether it is wrong. ";
                            message += string.Format("ErrorCode:{0:x}", (int)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);
                            Log.WriteIfEnabled(LogCategory.Error, "AxisMovePosition", message);
                            throw new DeviceException(ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE.ToString(), (int)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);

                        }
                        Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Move Axis {0}, Target Position:{1}", Params[i].Ax.ToString(), destination);
                        // ACSC_NONE gives an absolute move. Rz below uses ACSC_AMF_RELATIVE with a
                        // relative distance.
                        mChannel.ToPointAsync(MotionFlags.ACSC_NONE, axisEnum, destination);
                    }
                    else
                    {
                        // The relative distance is computed from Rz's current feedback at command
                        // time, so Rz must not already be moving for the route to be correct.
                        double moveDistance = RzRouterStandardize(Params[i].Pos);
                        Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Move Axis Rz, Relative distance:{0}", moveDistance);

                        mChannel.ToPointAsync(MotionFlags.ACSC_AMF_RELATIVE, axisEnum, moveDistance);
                    }
                }
                // Each axis gets 10 s (twice this value) to finish; a timeout raises an ACS
                // exception that is rethrown.
                timeout = 5000;
                for (int i = 0; i < Params.Count; i++)
                {
                    ACS.SPiiPlusNET.Axis axisEnum = mAX[(int)Params[i].Ax];
                    Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Wait Axis " + Params[i].Ax.ToString() + " motion End");
                    mChannel.WaitMotionEnd(axisEnum, timeout * 2);
                    mChannel.EndSequence(axisEnum);
                    Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Axis " + Params[i].Ax.ToString() + " motion is already end");
                    // Rebases the Rz feedback only after Rz itself has stopped, so the (-360, 0]
                    // reading holds before the next command.
                    if (Params[i].Ax == Axis.Rz)
                        RzRangeStandardize();
                }
                Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Wait Axis Z motion end in the end.");
                // Z is waited on even when it was not in the list; when it was, this second wait
                // returns at once.
                mChannel.WaitMotionEnd(mAX[(int)Axis.Z], timeout * 2);
                mChannel.EndSequence(mAX[(int)Axis.Z]);
                Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Z Axis wait in the end is already end.");

            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Move2Point ---<<<");
        }

        /// <summary>
        /// Moves one axis to an absolute position and blocks until it stops. The axis must be
        /// enabled and the target inside its range; Rz is turned into the shorter relative move
        /// inside (-360, 0].
        /// </summary>
        public void AxisMovePosition(Axis axis, double position)
        {
            Log.WriteIfEnabled(LogCategory.Information, mSource, "AxisMovePosition --->>> (Axis:{0} Position:{1})", axis.ToString(), position);

            if (!StatusJudge(axis))
            {
                string message = "Message:The status of Axis " + axis.ToString() + " is false .\n";
                Log.WriteIfEnabled(LogCategory.Error, string.Format("Move2Point-Axis{0}", axis), message);
                throw new DeviceException(ErrorCode.PARAMETER_INVALID.ToString(), (int)ErrorCode.PARAMETER_INVALID);

            }

            // The check and throw sit outside the try, so this DeviceException reaches the caller
            // unchanged rather than passing through ErorMsg.
            if (position > mAxisRange[(int)axis].Max || position < mAxisRange[(int)axis].Min)
            {
                int errorCode = 0x12001;

                string message = "Message:The position value is out of range.\n";
                message += "Message:The range of Axis " + axis.ToString() + " is " + mAxisRange[(int)axis].Min.ToString() + " to " + mAxisRange[(int)axis].Max.ToString() + ".\n";
                message += "Message:The position user specify is " + position.ToString() + ".\n";
                message += "Message:Please check your position entered whether it is wrong. ";
                message += string.Format("ErrorCode:{0:x}", errorCode);
                Log.WriteIfEnabled(LogCategory.Error, "AxisMovePosition", message);
                throw new DeviceException(ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE.ToString(), (int)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);
            }
            try
            {
                if (axis == Axis.Rz)
                {
                    // Rz is rebased first so the route below is computed from a reading already in
                    // (-360, 0]; AxisMoveRelative then repeats the enable and range checks.
                    RzRangeStandardize();
                    AxisMoveRelative(Axis.Rz, RzRouterStandardize(position));
                }
                else
                {
                    int timeout = 5000;
                    // Blocking absolute move followed by up to 10 s waiting for motion end.
                    mChannel.ToPoint(MotionFlags.ACSC_NONE, mAX[(int)axis], position);
                    mChannel.WaitMotionEnd(mAX[(int)axis], timeout * 2);
                    Log.WriteIfEnabled(LogCategory.Information, mSource, "AxisMovePosition ---<<<");
                }
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisMovePosition ---<<<");
        }

        /// <summary>
        /// Moves an axis by a distance from its reference position after checking it is enabled and
        /// that the end point is inside its range, then waits up to 10 s and rebases Rz.
        /// </summary>
        public void AxisMoveRelative(Axis axis, double distance)
        {
            Log.WriteIfEnabled(LogCategory.Information, mSource, "AxisMoveRelative --->>> (Axis:{0} distance:{1})", axis.ToString(), distance);

            if (!StatusJudge(axis))
            {
                string message = "Message:The status of Axis " + axis.ToString() + " is false .\n";
                Log.WriteIfEnabled(LogCategory.Error, string.Format("Move2Point-Axis{0}", axis), message);
                throw new DeviceException(ErrorCode.PARAMETER_INVALID.ToString(), (int)ErrorCode.PARAMETER_INVALID);

            }

            double position = 0.0;
            double destination = 0.0;
            // The range check uses the reference (commanded) position, not feedback, so the
            // destination is where the profile will end.
            position = mChannel.GetRPosition(mAX[(int)axis]);
            destination = position + distance;
            if (axis == Axis.Rz)
            {
                // For Rz the destination is folded by MathLib.StdRz0ToN360 before the range check,
                // so a move that crosses 0 or -360 is judged by its folded end point.
                MathLib.StdRz0ToN360(ref destination);
            }
            if (destination > mAxisRange[(int)axis].Max || destination < mAxisRange[(int)axis].Min)
            {
                int errorCode = 0x12001;
                string message = "Message:The distance value is out of range.\n";
                message += "Message:The range of Axis " + axis.ToString() + " is " + mAxisRange[(int)axis].Min.ToString() + " to " + mAxisRange[(int)axis].Max.ToString() + ".\n";
                message += "Message:The distance user specify is " + distance.ToString() + ".\n";
                message += "Message:The position will move to is " + destination.ToString() + ".\n";
                message += "Message:Please check your distance entered whether it is wrong. ";
                message += string.Format("ErrorCode:{0:x}", errorCode);
                Log.WriteIfEnabled(LogCategory.Error, "AxisMoveRelative", message);
                throw new DeviceException(ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE.ToString(), (int)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);
            }
            try
            {
                int timeout = 5000;
                // The unfolded distance is what the controller receives; only the Rz feedback is
                // rebased afterwards.
                mChannel.ToPoint(MotionFlags.ACSC_AMF_RELATIVE, mAX[(int)axis], distance);
                mChannel.WaitMotionEnd(mAX[(int)axis], timeout * 2);
                mChannel.EndSequence(mAX[(int)axis]);
                // Runs for every axis, so after any relative move the method also waits up to 10 s
                // for Rz to be still and rebases it if needed.
                RzRangeStandardize();
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisMoveRelative ---<<<");
        }

        public void AxisHome(Axis axis)
        {
        }

        /// <summary>
        /// Enables the motor and waits up to 5 s for the controller to report it enabled; a timeout
        /// is rethrown.
        /// </summary>
        public void AxisEnable(Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisEnable --->>> (Axis:{0})", axis.ToString());
            try
            {
                int timeout = 5000;
                mChannel.Enable(mAX[(int)axis]);
                mChannel.WaitMotorEnabled(mAX[(int)axis], 1, timeout);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisEnable ---<<<");
        }

        /// <summary>
        /// Disables the motor and waits up to 5 s for the enabled state to read 0.
        /// </summary>
        public void AxisDisable(Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisEnable --->>> (Axis:{0})", axis.ToString());
            try
            {
                int timeout = 5000;

                mChannel.Disable(mAX[(int)axis]);
                mChannel.WaitMotorEnabled(mAX[(int)axis], 0, timeout);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisEnable --->>>");
        }

        /// <summary>
        /// Writes the controller's velocity value for the axis; it affects later moves, not one
        /// already running.
        /// </summary>
        public void AxisSetVelocity(Axis axis, double velocity)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisSetVelocity --->>> (Axis:{0} Velocity:{1})", axis.ToString(), velocity);
            try
            {
                mChannel.SetVelocity(mAX[(int)axis], velocity);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisSetVelocity ---<<< ");
        }

        public double AxisGetVelocity(Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisGetVelocity --->>> (Axis:{0})", axis.ToString());
            double velocity = 0.0;
            try
            {
                velocity = mChannel.GetVelocity(mAX[(int)axis]);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisGetVelocity ---<<< (Velocity:{0})", velocity);
            return velocity;
        }

        public double AxisReferencePosition(Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "AxisReferencePosition >> (Axis:{0})", axis.ToString());
            double position = 0.0;
            try
            {
                position = mChannel.GetRPosition(mAX[(int)axis]);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "AxisReferencePosition << (Position:{0})", position);
            return position;
        }

        /// <summary>
        /// Returns the Rz feedback only after waiting for Rz motion to end and rebasing it, so the
        /// result is inside (-360, 0]; other axes are read directly.
        /// </summary>
        public double AxisFeedBackPosition(Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisFeedBackPosition --->>> (Axis:{0})", axis.ToString());
            double position = 0.0;
            try
            {
                if (axis == Axis.Rz)
                    RzRangeStandardize();

                position = mChannel.GetFPosition(mAX[(int)axis]);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "AxisFeedBackPosition ---<<< (Position:{0})", position);
            return position;
        }

        /// <summary>
        /// Maps a logical variable type to either one controller output bit, returned as 0 or 1, or
        /// a named controller variable read over the index range in the chosen buffer. Unknown
        /// types return null.
        /// </summary>
        public object ReadVariable(WSVariableType variableType, int startIndex, int endIndex, int bufferID)
        {
            object result = null;

            // Buffer ids that are not defined ProgramBuffer values fall back to ACSC_NONE, which
            // addresses a global variable.
            ProgramBuffer eBufferNo = IntConvertToProgramBufferEnum(bufferID);

            switch (variableType)
            {
                case WSVariableType.RobotStatus:
                    // Output bits are read from output word 0; the start and end indexes and
                    // buffer are not used for these types.
                    result = ReadDigitalOutput(0, 6);
                    break;
                case WSVariableType.PreAlignReady:
                    result = ReadDigitalOutput(0, 0);
                    break;
                case WSVariableType.PreAlignOffset:
                    result = mChannel.ReadVariable("RZ_PCCD_OFFSET", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.Focusparam:
                    result = mChannel.ReadVariable("TARGRAD", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.MFCError:
                    result = ReadDigitalOutput(0, 14);
                    break;
                case WSVariableType.AlignerError:
                    result = ReadDigitalOutput(0, 1);
                    break;
                case WSVariableType.IsSwapStandby:
                    result = mChannel.ReadVariable("Swap_Standby", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.IsSwapping:
                    result = mChannel.ReadVariable("Swapping", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.IsSwapError:
                    result = mChannel.ReadVariable("Swapping_Error", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.AsynRzArray:
                    result = mChannel.ReadVariable("Rz_M", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.AsynRzIndex:
                    result = mChannel.ReadVariable("Rz_Index_M", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.AsynStartPosRz:
                    result = mChannel.ReadVariable("Rz_Start_Pos_S", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.AbortOrientation:
                    result = mChannel.ReadVariable("Ori_Abort", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.IsEnableAutoFocus:
                    result = mChannel.ReadVariable("Auto_Focus_SW", eBufferNo, startIndex, endIndex);
                    break;
                default:
                    break;
            }
            Log.WriteIfEnabled(LogCategory.Information, mSource, string.Format("ReadVariable result = {0}", result));
            return result;
        }

        /// <summary>
        /// Writes a logical variable: bit types go through the read-modify-write in WriteOutput and
        /// need a bool value, named variables are written to the chosen buffer. Types without a
        /// case, such as AsynRzIndex and AsynStartPosRz, are silently ignored.
        /// </summary>
        public void WriteVariable(WSVariableType variableType, object variableValue, int startIndex, int endIndex, int bufferID)
        {
            ProgramBuffer eBufferNo = IntConvertToProgramBufferEnum(bufferID);
            switch (variableType)
            {
                case WSVariableType.RobotStatus:
                    // The unboxing cast needs an actual bool; any other boxed type raises
                    // InvalidCastException.
                    WriteOutput(((byte)0), ((byte)6), (bool)variableValue);
                    break;
                case WSVariableType.PreAlignReady:
                    WriteOutput(((byte)0), ((byte)0), (bool)variableValue);
                    break;
                case WSVariableType.PreAlignOffset:
                    mChannel.WriteVariable(variableValue, "RZ_PCCD_OFFSET", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.Focusparam:
                    mChannel.WriteVariable(variableValue, "TARGRAD", eBufferNo, startIndex, endIndex);
                    break;
                case WSVariableType.MFCError:
                    WriteOutput(((byte)0), ((byte)14), (bool)variableValue);
                    break;
                case WSVariableType.AlignerError:
                    WriteOutput(((byte)0), ((byte)1), (bool)variableValue);
                    break;
                case WSVariableType.IsSwapStandby:
                    // The swap, Rz array, abort and auto-focus variables always write element 0 to
                    // 0, ignoring the caller's start and end indexes.
                    mChannel.WriteVariable(variableValue, "Swap_Standby", eBufferNo, 0, 0);
                    break;
                case WSVariableType.IsSwapping:
                    mChannel.WriteVariable(variableValue, "Swapping", eBufferNo, 0, 0);
                    break;
                case WSVariableType.IsSwapError:
                    mChannel.WriteVariable(variableValue, "Swapping_Error", eBufferNo, 0, 0);
                    break;
                case WSVariableType.AsynRzArray:
                    mChannel.WriteVariable(variableValue, "Rz_M", eBufferNo, 0, 0);
                    break;
                case WSVariableType.AbortOrientation:
                    mChannel.WriteVariable(variableValue, "Ori_Abort", eBufferNo, 0, 0);
                    break;
                case WSVariableType.IsEnableAutoFocus:
                    mChannel.WriteVariable(variableValue, "Auto_Focus_SW", eBufferNo, 0, 0);
                    break;
            }
        }

        /// <summary>
        /// Reads one element of the controller's ANALOG_INPUT array; id 0 is the chuck vacuum used
        /// by the presence and unload checks.
        /// </summary>
        public double ReadInput(byte id)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadInput --->>>(Byte id:{0})", id.ToString());
            double value = 0.0;
            try
            {
                int index = id;
                object ob = mChannel.ReadVariable("ANALOG_INPUT", ProgramBuffer.ACSC_NONE, index, index);
                // The boxed value is unboxed as int, so the controller must return an integer for
                // this element before it widens to double.
                value = (int)ob;
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadInput --->>>(Value:{0})", value);

            return value;
        }

        /// <summary>
        /// Returns the whole 32-bit DIGITAL_INPUT word at index id; callers mask the bits they
        /// need.
        /// </summary>
        public int ReadDigitalInput(byte id)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadDigitalInput >>(BoardId id:{0})", id);
            int value = 0;
            try
            {
                object ob = mChannel.ReadVariable("DIGITAL_INPUT", ProgramBuffer.ACSC_NONE, id, id);
                value = (int)ob;
                Log.WriteIfEnabled(LogCategory.Information, mSource, "ReadDigitalInput >>(value:{0})", value);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadDigitalInput >>(Value:{0})", value);

            return value;
        }

        /// <summary>
        /// Returns one bit of a digital input word as 1 or 0, bit 0 being the least significant;
        /// for word 0x1000 and bit 12 the result is 1.
        /// </summary>
        public int ReadDigitalInput(byte id, byte bitID)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadDigitalInput >>(BoardId id:{0}, BitID : {1})", id, bitID);
            int value=0;
            try
            {
                BitArray bitArray = new BitArray(32);
                object ob = mChannel.ReadVariable("DIGITAL_INPUT", ProgramBuffer.ACSC_NONE, id, id);
                int[] array = { (int)ob };
                // Rebuilding the BitArray from the int discards the 32-bit array allocated above;
                // bits map LSB first.
                bitArray = new BitArray(array);
                bool btmp = bitArray.Get(bitID);
                if (btmp == true) value = 1;
                Log.WriteIfEnabled(LogCategory.Information, mSource, "ReadDigitalInput >>(value:{0})", btmp);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadDigitalInput >>(Value:{0})", value);

            return value;
        }

        /// <summary>
        /// Same bit extraction as the input version, but on DIGITAL_OUTPUT, so it reports what was
        /// last written rather than a sensor.
        /// </summary>
        public int ReadDigitalOutput(byte id, byte bitID)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadDigitalOutput >>(BoardId id:{0}, BitID : {1})", id, bitID);
            int value = 0;
            try
            {
                BitArray bitArray = new BitArray(32);
                object ob = mChannel.ReadVariable("DIGITAL_OUTPUT", ProgramBuffer.ACSC_NONE, id, id);
                int[] array = { (int)ob };
                bitArray = new BitArray(array);
                bool btmp = bitArray.Get(bitID);  
                if (btmp == true) value = 1;               
                Log.WriteIfEnabled(LogCategory.Information, mSource, "ReadDigitalOutput >>(value:{0})", btmp);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "ReadDigitalOutput >>(Value:{0})", value);

            return value;
        }

        /// <summary>
        /// Changes one bit of the DIGITAL_OUTPUT word while leaving the other 31 bits as read. The
        /// id is only logged; both the read and the write address the variable with indexes -1, -1.
        /// </summary>
        public void WriteOutput(byte id, byte BitId, bool value)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "WriteOutput --->>> (OutReg id:{0} Bit-id:{1})", id.ToString(), BitId.ToString());
            try
            {
                BitArray bitArray = new BitArray(32);

                // Reading the current word first is what keeps other outputs, such as vacuum and
                // gripper bits, from being cleared by this write.
                object outputValue = mChannel.ReadVariable("DIGITAL_OUTPUT", ProgramBuffer.ACSC_NONE, -1, -1);
                int[] array = { (int)outputValue };
                bitArray = new BitArray(array);

                // Example: current word 0x0040, setting bit 12 true gives 0x1040.
                bitArray.Set(BitId, value);

                int[] buffer = new int[1];
                bitArray.CopyTo(buffer, 0);
                Log.WriteIfEnabled(LogCategory.Information, "WaferStage", "Write Scalar:{0:x4}", buffer[0]);

                mChannel.WriteVariable(buffer[0], "DIGITAL_OUTPUT", ProgramBuffer.ACSC_NONE, -1, -1);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "WriteOutput ---<<<");
        }

        public void ReadInput(InReg id)
        {
            throw new NotSupportedException();
        }

        public void WriteOutput(OutReg id, bool value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens the gripper by clearing bit 12 and setting bit 15 of output word 0, then polls up
        /// to ten times at 100 ms for the gripper to leave the closed state. Returns at once when
        /// it already reads open.
        /// </summary>
        public void GripperOpen()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GripperOpen --->>> ()");

            try
            {
                // Any input pattern other than the open code counts as closed, so a gripper stuck
                // midway is still driven open.
                bool gripperClose = GetGripperCloseStatus();
                if (!gripperClose)
                    return;

                // The two outputs are driven opposite each other; close uses the reverse pair.
                WriteOutput(((byte)0), ((byte)12), false);
                WriteOutput(((byte)0), ((byte)15), true);

                System.Threading.Thread.Sleep(mWaitGripperOpenTime);
                // Waits about 1 s plus mWaitGripperOpenTime in total; on the tenth failed poll it
                // throws, and ErorMsg rethrows that exception.
                for (int i = 0; i < 10; i++)
                {
                    System.Threading.Thread.Sleep(100);

                    gripperClose = GetGripperCloseStatus();
                    if (!gripperClose)
                    {
                        break;
                    }
                    else if (i == 9)
                    {
                        string message = string.Format("Message:The gripper open failed.\n");
                        message += string.Format("Message:Please check the gripper. ");
                        Log.WriteIfEnabled(LogCategory.Fatal, mSource, message);

                        throw new Exception(message);
                    }
                }
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GripperOpen ---<<<");
        }

        /// <summary>
        /// Closes the gripper by setting bit 12 and clearing bit 15, then polls input word 0 for
        /// the exact closed code 0xA5. Up to three attempts of ten 100 ms polls are made before it
        /// throws.
        /// </summary>
        public void GripperClose()
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GripperClose --->>>");

            bool gripperClose = false;
            try
            {
                // Unlike GetGripperCloseStatus, only the exact closed code counts here, so an
                // in-between reading still triggers the close sequence.
                int status = ReadDigitalInput(0);
                if (status == 0xA5)
                    return;

                for (int loop = 0; loop < 3; loop++)
                {
                    // Outputs are rewritten on every attempt, which re-drives the gripper if the
                    // first command did not take.
                    WriteOutput(((byte)0), ((byte)12), true);
                    WriteOutput(((byte)0), ((byte)15), false);

                    System.Threading.Thread.Sleep(mWaitGripperCloseTime);
                    // The throw fires only on the last poll of the third attempt, giving up to
                    // about 3 s plus three close waits before failing.
                    for (int i = 0; i < 10; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                        status = ReadDigitalInput(0);
                        if (status == 0xA5)
                        {
                            gripperClose = true;
                            break;
                        }
                        else if (i == 9 && loop == 2)
                        {
                            string message = string.Format("Message:The gripper close failed.\n");
                            message += string.Format("Message:Please check the gripper. ");
                            Log.WriteIfEnabled(LogCategory.Fatal, mSource, message);

                            throw new Exception(message);
                        }
                    }
                    if (gripperClose)
                    {
                        break;
                    }
                }
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "GripperClose ---<<<");
        }

        /// <summary>
        /// Runs the orientation or stress program in buffer 2 from the given label, waits for it to
        /// end, then returns the rebased Rz feedback position. For Orientation a wafer must be held
        /// by vacuum first; any failure stops that buffer, kills all motion and rethrows.
        /// </summary>
        public double OrientationAndStress(string label)
        {
            WaferStageStatus status = new WaferStageStatus();

            // A fresh stopwatch per call, so the logged time covers just this run; the log line is
            // skipped when the call throws.
            mTotalOrientationUseTime = new Stopwatch();
            mTotalOrientationUseTime.Start();

            double fsresult = 0;

            try
            {
                // The label is trimmed only for these comparisons; RunBuffer receives it as
                // passed.
                if (label.Trim().Equals("Orientation"))
                {
                    double vacuumValue = GetChuckVacuumValue();
                    double useVacuumOpenValueLimit = mVacuumOpenValueLimit;
                    // Same threshold as JudgeWaferExistOnStage: a learned open value of 1000 with
                    // 0.2 gives 1200, otherwise the configured open limit is used.
                    if (Math.Abs(mVacuumOpenValue) > 0.0001)
                    {
                        useVacuumOpenValueLimit = mVacuumOpenValue * (1 + mVacuumOpenWithWaferIncreasePercent);
                    }

                    // This only reads the current vacuum; it neither opens the vacuum nor waits,
                    // so the vacuum must already be on.
                    if (vacuumValue < useVacuumOpenValueLimit)
                    {
                        string message = "Can not execute with no wafer on the stage./n";
                        message += "Please Set a wafer on stage and open vacuum.";
                        message += string.Format("Vacuum now is {0}, must over than {1}.", vacuumValue, useVacuumOpenValueLimit);
                        Log.WriteIfEnabled(LogCategory.Warning, mSource, message);

                        throw new Exception(message);
                    }
                }

                int nProgramState;
                // A program still running in the buffer is stopped first, since starting the
                // buffer again while it runs would fail.
                nProgramState = (int)mChannel.GetProgramState((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo);
                if ((nProgramState & (int)ProgramStates.ACSC_PST_RUN) != 0)
                {
                    mChannel.StopBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo);
                }

                mChannel.RunBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo, label);

                // Orientation gets 6 s; Stress gets 3,100,000 ms, about 51.7 minutes, before
                // WaitProgramEnd times out.
                int timeout = 6000;
                if (label.Trim().Equals("Stress"))
                {
                    timeout = 3100000;
                }
                mChannel.WaitProgramEnd((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo, timeout);
                for (int i = 0; i < 4; i++)
                {
                    status.AxisSt[i].Enable = Convert.ToBoolean(mChannel.GetMotorState(mAX[i]) & MotorStates.ACSC_MST_ENABLE);
                    status.AxisSt[i].SetPosition = mChannel.GetRPosition(mAX[i]);
                    status.AxisSt[i].ActualPosition = mChannel.GetFPosition(mAX[i]);
                    status.AxisSt[i].Velocity = mChannel.GetVelocity(mAX[i]);
                }

                // The program may leave Rz outside (-360, 0]; rebasing before reading keeps the
                // returned angle in that band.
                RzRangeStandardize();
                fsresult = AxisFeedBackPosition(Axis.Rz);
            }
            catch (ACSException ex)
            {
                // Stopping the buffer and killing all motions keeps axes from continuing after a
                // failed or timed-out program; ErorMsg then rethrows.
                mChannel.StopBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo);
                mChannel.KillAll();
                Log.WriteIfEnabled(LogCategory.Error, mSource, "Catch ACSException");
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                mChannel.StopBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo);
                mChannel.KillAll();
                Log.WriteIfEnabled(LogCategory.Error, mSource, "Catch Exception");
                ErorMsg(ex);
            }

            mTotalOrientationUseTime.Stop();

            Log.WriteIfEnabled(LogCategory.Information, mSource, "{0}ms -- Orientation-Total Execute Time", ((decimal)mTotalOrientationUseTime.Elapsed.TotalMilliseconds).ToString());

            return fsresult;
        }

        /// <summary>
        /// Restarts buffer 5 from its start and blocks up to 10 s for it to end. It has no handler,
        /// so controller exceptions reach the caller unwrapped.
        /// </summary>
        public void EdgeAcq()
        {
            int bufferNo = 5;
            int nProgramState;
            nProgramState = (int)mChannel.GetProgramState((ProgramBuffer)bufferNo);
            if ((nProgramState & (int)ProgramStates.ACSC_PST_RUN) != 0)
            {
                mChannel.StopBuffer((ProgramBuffer)bufferNo);
            }
            mChannel.RunBuffer((ProgramBuffer)bufferNo, null);
            mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, 10000);
        }

        /// <summary>
        /// Starts a continuous velocity-mode jog that runs until StopAxisMove halts the axis; the
        /// sign of velocity sets direction.
        /// </summary>
        public void JogRz(Axis axis, double velocity)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Jog --->>> (Axis:{0})", axis.ToString());
            try
            {
                mChannel.Jog(MotionFlags.ACSC_AMF_VELOCITY, mAX[(int)axis], velocity);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Jog ---<<< (Velocity:{0})", velocity);
        }

        /// <summary>
        /// Moves the axis to Destination at the given velocity with an end velocity of 0, and waits
        /// up to 5 s, not 10 s like the other moves.
        /// </summary>
        public void JogZ(Axis axis, double velocity, double Destination)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Jog --->>> (Axis:{0})", axis.ToString());
            int timeout = 5000;
            try
            {
                mChannel.ExtToPoint(MotionFlags.ACSC_AMF_VELOCITY | MotionFlags.ACSC_AMF_ENDVELOCITY, mAX[(int)axis], Destination, velocity, 0);

                mChannel.WaitMotionEnd(mAX[(int)axis], timeout);

            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Jog ---<<< (Velocity:{0})", velocity);
        }

        /// <summary>
        /// Halts the axis with its deceleration and then ends the motion sequence, which is how
        /// jogs started by JogRz are stopped.
        /// </summary>
        public void StopAxisMove(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "StopJog --->>> (Axis:{0})", ax.ToString());
            try
            {
                mChannel.Halt(mAX[(int)ax]);
                mChannel.EndSequence(mAX[(int)ax]);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "StopJog ---<<< ");
        }

        /// <summary>
        /// Loads control and move parameters for one mode for all four axes and writes each
        /// parameter name as a four-element controller array. Slot order is Y, Rz, X, Z, matching
        /// controller axes 0 to 3.
        /// </summary>
        public void SetMoveMode(MoveMode mode)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "SetMoveParams >> (mode:{0})", mode);

            // One parameter list per controller axis; control and move parameters are appended to
            // the same list for each axis.
            System.Collections.Generic.List<Cimetrix.CimControlFramework.Configuration.Parameter>[] ps = new System.Collections.Generic.List<Cimetrix.CimControlFramework.Configuration.Parameter>[4];
            for (int i = 0; i < 4; i++)
            {
                ps[i] = new System.Collections.Generic.List<Cimetrix.CimControlFramework.Configuration.Parameter>();
            }

            // load control params
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Load controls parameters.");
            // The X branch fills slot 2, Y slot 0, Rz slot 1 and Z slot 3, so the written arrays
            // line up with mAX.
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_X", mode.ToString())).GetParameters("", ps[2]);
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Y", mode.ToString())).GetParameters("", ps[0]);
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Rz", mode.ToString())).GetParameters("", ps[1]);
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Z", mode.ToString())).GetParameters("", ps[3]);

            // load move params
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "Load move parameters.");
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.X", mode.ToString())).GetParameters("", ps[2]);
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Y", mode.ToString())).GetParameters("", ps[0]);
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Rz", mode.ToString())).GetParameters("", ps[1]);
            mMcBranch.FindBranch(string.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Z", mode.ToString())).GetParameters("", ps[3]);


            // Parameter names come from the Y list; the other three lists are indexed by the same
            // position j, so all four must list the same names in the same order.
            for (int j = 0; j < ps[0].Count(); j++)
            {
                string name = ps[0][j].Name;
                double[] tmp = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    // In both stress modes the VEL array takes Rz and Y speeds from mRzVEL and
                    // mYVEL, set by CalcStartPositionOffSet, instead of the configured values.
                    if ((mode == MoveMode.StressHighSensitivity || mode == MoveMode.StressHighProductivity) && i == 1 && name.Equals("VEL"))
                    {
                        // Stress Mode Rz need down speed
                        tmp[i] = mRzVEL;
                    }
                    else if((mode == MoveMode.StressHighSensitivity || mode == MoveMode.StressHighProductivity) && i == 0 && name.Equals("VEL"))
                    {
                        tmp[i] = mYVEL;
                    }
                    else
                    {
                        // Example: for name ACC the written array is [Y ACC, Rz ACC, X ACC, Z ACC]
                        // parsed from configuration.
                        tmp[i] = double.Parse(ps[i][j].Value);
                    }
                }
                Log.WriteIfEnabled(LogCategory.Debug, mSource, string.Format("name:{0}, [{1},{2},{3},{4}]", name, tmp[0], tmp[1], tmp[2], tmp[3]));
                mChannel.WriteVariable(tmp, name, ProgramBuffer.ACSC_NONE);
            }

            Log.WriteIfEnabled(LogCategory.Debug, mSource, "SetMoveParams ---<<<");
        }


        /// <summary>
        /// Sets the controller's Auto_Focus_SW variable to 1; buffer id -1 resolves through
        /// IntConvertToProgramBufferEnum.
        /// </summary>
        public void EnableFocusOnTheFly()
        {
            WriteVariable(WSVariableType.IsEnableAutoFocus, 1, 0, 0, -1);
        }

        public void DisableFocusOnTheFly()
        {
            WriteVariable(WSVariableType.IsEnableAutoFocus, 0, 0, 0, -1);
        }

        /// <summary>
        /// Runs one stress scan: writes trigger start, step, end and Rz speed, switches to stress
        /// move parameters, runs the Stress program, then reads back the sample count and the Rz
        /// and Z sample arrays. Common mode is restored whether the scan succeeds or fails.
        /// </summary>
        public void StressMeasure(List<MotionParam> Params, double startPos, double interval, double lastPoint, ref int rzIndex, ref List<double> rzArray, ref List<double> fsArray)
        {
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "StressMeasure --->>>");
            try
            {

                // Set fly mode params
                SetStressParams(startPos, interval, lastPoint, mRzVEL);

                // Set move common params for common Rz move
                SetMoveMode(MoveMode.StressHighProductivity);

                // Blocks for up to about 51.7 minutes; a failure inside is rethrown and lands in
                // the outer handlers, which restore Common mode.
                OrientationAndStress("Stress");

                try
                {
                    object rzResult = mChannel.ReadVariable("Rz_Start_Pos_S", ProgramBuffer.ACSC_NONE);
                    object rzIndexValue = mChannel.ReadVariable("Rz_Index_M", ProgramBuffer.ACSC_NONE);
                    // The count comes from Rz_Index_M; the lists below hold the whole controller
                    // arrays, so callers use rzIndex to know how many entries are filled.
                    rzIndex = (Int32)rzIndexValue;

                    Log.WriteIfEnabled(LogCategory.Debug, mSource, string.Format("Stress FSResult Count = {0}", rzIndexValue));

                    // Both arrays are read as globals and cast to double[], so the controller
                    // variables must be real arrays.
                    double[] vRzArray = (double[])mChannel.ReadVariable("Rz_M", ProgramBuffer.ACSC_NONE);

                    rzArray = new List<double>(vRzArray);

                    double[] vFsArray = (double[])mChannel.ReadVariable("Z_M", ProgramBuffer.ACSC_NONE);

                    fsArray = new List<double>(vFsArray);

                    Log.WriteIfEnabled(LogCategory.Information, mSource, string.Format("RzArray.Length={0},vFsArray.Length={1}", vRzArray.Length, vFsArray.Length));
                    Log.WriteIfEnabled(LogCategory.Information, mSource, string.Format("rzArray.Count={0},fsArray.Count={1}", rzArray.Count, fsArray.Count));
                }
                catch (Exception ex)
                {
                    ErorMsg(ex);
                }
                // Back to Common mode so later ordinary moves do not run with the stress
                // velocities.
                SetMoveMode(MoveMode.Common);
            }
            catch (ACSException ex)
            {
                SetMoveMode(MoveMode.Common);
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                SetMoveMode(MoveMode.Common);
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, mSource, "StressMeasure ---<<<");
        }

        /// <summary>
        /// Loads stress-mode Y and Rz motion parameters, replaces their velocities with the
        /// caller's, and when they pass the limits computes the start offsets r and rz from
        /// velocity, acceleration and jerk. Out-of-limit inputs are only logged and leave r and rz
        /// unchanged.
        /// </summary>
        public void CalcStartPositionOffSet(double rVel, double rzVel, ref double r, ref double rz)
        {
            //Get Move Params
            GetMoveParams();

            Log.WriteIfEnabled(LogCategory.Information, "Debug-PositionOffSet", string.Format("StressMeasure--RVel= {0}, RzVel = {1} ---<<<", rVel, rzVel));

            // These overwrite the loaded velocities and stay in effect for later SetMoveMode
            // stress calls and StressMeasure.
            mRzVEL = rzVel;
            mYVEL = rVel;

            // Only the first failing limit is logged, in the order Y velocity 6, Rz velocity 240,
            // Y acceleration 400, Rz acceleration 60.
            if (mYVEL > 6)
            {
                Log.WriteIfEnabled(LogCategory.Error, "YVEL", " YVEL OverThan 6---<<<");
            }
            else if (mRzVEL > 240)
            {
                Log.WriteIfEnabled(LogCategory.Error, "YVEL", " RzVEL OverThan 240---<<<");

            }
            else if (mYACC > 400)
            {
                Log.WriteIfEnabled(LogCategory.Error, "YVEL", " YCC OverThan400---<<<");

            }
            else if (mRzACC > 60)
            {
                Log.WriteIfEnabled(LogCategory.Error, "YVEL", " RzACC OverThan 60---<<<");

            }
            else
            {
                double t1 = mYVEL / mYACC + mYACC / mYJERK;
                double t2 = mRzVEL / mRzACC + mRzACC / mRzJERK;
                {
                    // r = YVEL^1.5 / sqrt(YJERK); with YVEL 4 and YJERK 16 this is 8 / 4 = 2.
                    r = Math.Pow(mYJERK, -0.5) * Math.Pow(mYVEL, 1.5);
                    // rz = 0.5 * RzACC * sqrt(2 * YVEL / YJERK); with RzACC 50, YVEL 4 and YJERK
                    // 16 it is 0.5 * 50 * 0.7071 ≈ 17.68.
                    rz = 0.5 * mRzACC * Math.Pow(2.0 * mYVEL / mYJERK, 0.5);

                    Log.WriteIfEnabled(LogCategory.Information, "Debug-PositionOffSet", string.Format("StressMeasure--mYVEL= {0},mRZVEL = {1} ，R= {2},Rz = {3} ---<<<", mYVEL, mRzVEL, r, rz));
                }

            }

        }
        /// <summary>
        /// Stops one controller program buffer by number; errors are logged and rethrown.
        /// </summary>
        public void StopBuffer(int aCSPLBufferNo)
        {

            try
            {
                mChannel.StopBuffer((ProgramBuffer)aCSPLBufferNo);

            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
        }

        /// <summary>
        /// Turns off every defined light tower signal whose numeric value lies between StateYellow
        /// and InZero inclusive.
        /// </summary>
        public void LightTowerClearAlarm()
        {
            for (int i = (int)LightTowerSignal.StateYellow; i <= (int)LightTowerSignal.InZero; i++)
            {
                // Values in that numeric span that are not enum members are skipped, so gaps in
                // the enum are never written.
                if (Enum.IsDefined(typeof(LightTowerSignal), i))
                {
                    this.TurnLightTowerState((LightTowerSignal)i, false);
                }
            }
        }
        /// <summary>
        /// Switches one tower lamp on, off or blinking. Blink sets a partner output bit, and Off
        /// clears both the lamp and its partner.
        /// </summary>
        public void LightTowerChangeSignal(LightTowerSignal signal, SignalStatus state)
        {
            lock (mLock)
            {
                switch (signal)
                {
                    case LightTowerSignal.StateYellow:
                        {
                            if (state == SignalStatus.On)
                            {
                                TurnLightTowerState(LightTowerSignal.StateYellow, true);
                            }
                            else if (state == SignalStatus.Off)
                            {
                                TurnLightTowerState(LightTowerSignal.StateYellow, false);
                                TurnLightTowerState(LightTowerSignal.AlarmYellow, false);
                            }
                            else if (state == SignalStatus.Blink)
                            {
                                // Blink is produced by switching on a separate output bit tied to
                                // another signal, not by toggling this lamp. Blink does not clear
                                // the steady output; Off clears both.
                                TurnLightTowerState(LightTowerSignal.AlarmYellow, true);
                            }
                        }
                        break;
                    case LightTowerSignal.StateOrange:
                        {
                            if (state == SignalStatus.On)
                            {
                                TurnLightTowerState(LightTowerSignal.StateOrange, true);
                            }
                            else if (state == SignalStatus.Off)
                            {
                                TurnLightTowerState(LightTowerSignal.StateOrange, false);
                                TurnLightTowerState(LightTowerSignal.BarCode, false);
                            }
                            else if (state == SignalStatus.Blink)
                            {
                                TurnLightTowerState(LightTowerSignal.BarCode, true);
                            }
                        }
                        break;
                    case LightTowerSignal.StateBlue:
                        {
                            if (state == SignalStatus.On)
                            {
                                TurnLightTowerState(LightTowerSignal.StateBlue, true);
                            }
                            else if (state == SignalStatus.Off)
                            {
                                TurnLightTowerState(LightTowerSignal.StateBlue, false);
                                TurnLightTowerState(LightTowerSignal.DetectFace, false);
                            }
                            else if (state == SignalStatus.Blink)
                            {
                                TurnLightTowerState(LightTowerSignal.DetectFace, true);
                            }
                        }
                        break;
                    case LightTowerSignal.StateRed:
                        {
                            if (state == SignalStatus.On)
                            {
                                TurnLightTowerState(LightTowerSignal.StateRed, true);
                            }
                            else if (state == SignalStatus.Off)
                            {
                                TurnLightTowerState(LightTowerSignal.StateRed, false);
                                TurnLightTowerState(LightTowerSignal.InZero, false);
                            }
                            else if (state == SignalStatus.Blink)
                            {
                                TurnLightTowerState(LightTowerSignal.InZero, true);
                            }
                        }
                        break;
                    case LightTowerSignal.StateGeen:
                        {
                            if (state == SignalStatus.On)
                            {
                                TurnLightTowerState(LightTowerSignal.StateGeen, true);
                            }
                            else if (state == SignalStatus.Off)
                            {
                                TurnLightTowerState(LightTowerSignal.StateGeen, false);
                            }
                            else if (state == SignalStatus.Blink)
                            {
                            }
                        }
                        break;
                    case LightTowerSignal.StateGreen:
                        {
                            if (state == SignalStatus.On)
                            {
                                TurnLightTowerState(LightTowerSignal.StateGreen, true);
                            }
                            else if (state == SignalStatus.Off)
                            {
                                TurnLightTowerState(LightTowerSignal.StateGreen, false);
                            }
                            else if (state == SignalStatus.Blink)
                            {
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a signal to a bit of output board D1 by its enum value; Buzzer is never written by
        /// this path.
        /// </summary>
        private void TurnLightTowerState(LightTowerSignal signal, bool state)
        {
            if (signal != LightTowerSignal.Buzzer)
                WriteOutputLightTower((byte)OutputDigitalBoard.D1, (byte)signal, state);
        }

        /// <summary>
        /// Read-modify-write of one bit in DIGITAL_OUTPUT2 that keeps the other tower bits. Unlike
        /// WriteOutput, errors are logged as fatal but not rethrown, so a failed lamp change does
        /// not stop the caller.
        /// </summary>
        private void WriteOutputLightTower(byte id, byte BitId, bool value)
        {
            Log.WriteIfEnabled(LogCategory.Information, mSource, "WriteOutputLightTower --->>> (OutReg id:{0} Bit-id:{1}, value:{2})", id.ToString(), BitId.ToString(), value);
            try
            {
                BitArray bitArray = new BitArray(32);
                // The id argument is only logged; the variable is always addressed with indexes
                // -1, -1.
                object outputValue = mChannel.ReadVariable("DIGITAL_OUTPUT2", ProgramBuffer.ACSC_NONE, -1, -1);
                int[] array = { (int)outputValue };
                bitArray = new BitArray(array);

                bitArray.Set(BitId, value);

                int[] buffer = new int[1];
                bitArray.CopyTo(buffer, 0);
                mChannel.WriteVariable(buffer[0], "DIGITAL_OUTPUT2", ProgramBuffer.ACSC_NONE, -1, -1);
            }
            catch (ACSException ex)
            {

                Log.WriteIfEnabled(LogCategory.Fatal, "WaferStage",
                    "WriteOutput error ACS : " + ex.Message);
            }
            catch (Exception ex)
            {

                Log.WriteIfEnabled(LogCategory.Fatal, "WaferStage",
                    "WriteOutput error : " + ex.Message);
            }
        }
        
        /// <summary>
        /// True when the controller's motor state for the axis has the enable bit set; moves refuse
        /// axes for which this is false.
        /// </summary>
        private bool StatusJudge(Axis axis)
        {
            WaferStageStatus status = new WaferStageStatus();
            status.AxisSt[(int)axis].Enable = Convert.ToBoolean(mChannel.GetMotorState(mAX[(int)axis]) & MotorStates.ACSC_MST_ENABLE);
            if (status.AxisSt[(int)axis].Enable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches the ECS.WS branch again, replacing mMcBranch, and copies the
        /// StressHighProductivity move parameters named VEL, ACC, DEC, JERK and KDEC into the Y and
        /// Rz fields.
        /// </summary>
        private void GetMoveParams()
        {
            mMcBranch =
             Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService,
                Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.
                 Service.GetBranch("ECS.WS");

            // Same slot layout as SetMoveMode: Y in slot 0, Rz in 1, X in 2, Z in 3; only slots 0
            // and 1 are read below.
            System.Collections.Generic.List<Cimetrix.CimControlFramework.Configuration.Parameter>[] ps = new System.Collections.Generic.List<Cimetrix.CimControlFramework.Configuration.Parameter>[4];
            for (int i = 0; i < 4; i++)
            {
                ps[i] = new System.Collections.Generic.List<Cimetrix.CimControlFramework.Configuration.Parameter>();
            }
            // load move params
            mMcBranch.FindBranch(string.Format(
                "EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.X"))
               .GetParameters("", ps[2]);
            mMcBranch.FindBranch(string.Format(
                "EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.Y"))
               .GetParameters("", ps[0]);
            mMcBranch.FindBranch(string.Format(
                "EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.Rz"))
               .GetParameters("", ps[1]);
            mMcBranch.FindBranch(string.Format(
                "EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.Z"))
               .GetParameters("", ps[3]);

            for (int i = 0; i < ps.Count(); i++)
            {
                if (i == 0)
                {
                    for (int j = 0; j < ps[0].Count(); j++)
                    {
                        string name = ps[i][j].Name;
                        // Names are trimmed before matching; a name that appears twice leaves the
                        // later value in the field.
                        if (name.Trim().Equals("VEL"))
                            mYVEL = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("ACC"))
                            mYACC = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("DEC"))
                            mYDEC = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("JERK"))
                            mYJERK = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("KDEC"))
                            mYKDEC = double.Parse(ps[i][j].Value);
                    }
                }

                if (i == 1)
                {
                    for (int j = 0; j < ps[0].Count(); j++)
                    {
                        string name = ps[i][j].Name;
                        if (name.Trim().Equals("VEL"))
                            mRzVEL = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("ACC"))
                            mRzACC = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("DEC"))
                            mRzDEC = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("JERK"))
                            mRzJERK = double.Parse(ps[i][j].Value);
                        if (name.Trim().Equals("KDEC"))
                            mRzKDEC = double.Parse(ps[i][j].Value);
                    }
                }
            }

        }

        /// <summary>
        /// Writes the trigger window and Rz scan speed as controller globals that the Stress
        /// program reads.
        /// </summary>
        private void SetStressParams(double startTriggerR, double triggerStepR, double endTriggerR, double rzVel)
        {
            try
            {
                mChannel.WriteVariable(startTriggerR, "R_Start_Pos_S", ProgramBuffer.ACSC_NONE);
                mChannel.WriteVariable(endTriggerR, "R_End_Pos_S", ProgramBuffer.ACSC_NONE);
                mChannel.WriteVariable(triggerStepR, "R_Interver_S", ProgramBuffer.ACSC_NONE);
                mChannel.WriteVariable(rzVel, "Rz_Stress_vel", ProgramBuffer.ACSC_NONE);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
        }

        /// <summary>
        /// Reads the two exchange pin bits from input word 1 and reports which of the load and
        /// unload positions is occupied.
        /// </summary>
        private WaferStageStatus GetExchangePositionSensor()
        {
            WaferStageStatus status = new WaferStageStatus();

            int portStatus = ReadDigitalInput(1);
            status.WaferUnLoadPosExist = false;
            status.WaferLoadPosExist = false;

            int bitdata = 0x0003;    // UnloadPosition , LoadPosition   0000 0000 0000 0011
            int bitValue = bitdata & portStatus;
            // Masked value 0x0001 means unload only, 0x0002 load only.
            switch (bitValue)
            {
                case 0x0000:
                    break;
                case 0x0001:
                    status.WaferUnLoadPosExist = true;
                    break;
                case 0x0002:
                    status.WaferLoadPosExist = true;
                    break;
                case 0x0003:          // Abnormal
                    status.WaferLoadPosExist = true;
                    status.WaferUnLoadPosExist = true;
                    break;
                default:
                    Log.WriteIfEnabled(LogCategory.Fatal, mSource, "Pin status error.");
                    break;
            }

            return status;
        }


        /// <summary>
        /// Reports whether a wafer is held. A reading at or above the threshold counts at once;
        /// otherwise the vacuum is opened and polled, and closed again if it never passes the
        /// threshold.
        /// </summary>
        private bool JudgeWaferExistOnStage()
        {
            bool bWaferOnStage = false;
            double vacuumValue = GetChuckVacuumValue();
            // Until an open value has been learned the configured open limit is the threshold;
            // afterwards it is the learned value raised by the margin.
            double useVacuumOpenValueLimit = mVacuumOpenValueLimit;
            if (Math.Abs(mVacuumOpenValue) > 0.0001)
                useVacuumOpenValueLimit = mVacuumOpenValue * (1 + mVacuumOpenWithWaferIncreasePercent);

            if (vacuumValue < useVacuumOpenValueLimit)
            {
                TurnVacuumOpen();
                // This poll is also where mVacuumOpenValue gets learned the first time a reading
                // falls between the close and open limits.
                bWaferOnStage = JudgeVacuumOnState(useVacuumOpenValueLimit, true);
                if (!bWaferOnStage)
                    TurnVacuumClose();
            }
            else
                bWaferOnStage = true;

            return bWaferOnStage;
        }

        /// <summary>
        /// Polls the chuck vacuum with the unload count and succeeds once it drops below the close
        /// limit (default 500).
        /// </summary>
        private bool JudgeWaferUnloadSuccessIM()
        {
            bool unloadSuccess = false;
            unloadSuccess = JudgeVacuumOnState(mVacuumCloseValueLimit, false);

            return unloadSuccess;
        }

        /// <summary>
        /// Like the IM check, but succeeds when vacuum falls below the wafer-present threshold
        /// rather than the lower close limit.
        /// </summary>
        private bool JudgeWaferUnloadSuccessSS()
        {
            bool unloadSuccess = false;
            double useVacuumOpenValueLimit = mVacuumOpenValueLimit;
            if (Math.Abs(mVacuumOpenValue) > 0.0001)
                useVacuumOpenValueLimit = mVacuumOpenValue * (1 + mVacuumOpenWithWaferIncreasePercent);
            unloadSuccess = JudgeVacuumOnState(useVacuumOpenValueLimit, false);

            return unloadSuccess;
        }

        /// <summary>
        /// Polls the chuck vacuum until it is above the limit (true) or below it (false), sleeping
        /// between reads. Returns false when the configured number of reads all fail the test.
        /// </summary>
        private bool JudgeVacuumOnState(double vacuumValueLimit, bool greaterThanSpecifiedValue = true)
        {
            bool conditionMet = false;
            // Sleep time and both poll counts are read from configuration on each call, so changes
            // apply without a restart.
            int nJudgeSleepTime = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService,
                Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.VacuumJudgeSleepTime", 50);
            int nJudgeTimesLoad = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService,
                Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.VacuumJudgeTimesLoad", 20);
            int nJudgeTimesUnload = Cimetrix.Library.ServiceLocator<Cimetrix.CimControlFramework.Configuration.IConfigurationClientService,
                Cimetrix.CimControlFramework.Configuration.ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.VacuumJudgeTimesUnload", 5);
            int nVacuumJudgeTimes = 20;

            // Above-limit checks use the load count (default 20 reads); below-limit checks use the
            // unload count (default 5).
            if (greaterThanSpecifiedValue)
                nVacuumJudgeTimes = nJudgeTimesLoad;
            else
                nVacuumJudgeTimes = nJudgeTimesUnload;

            // One sleep precedes the first read, so the earliest possible answer is one sleep
            // period after the call.
            System.Threading.Thread.Sleep(nJudgeSleepTime);
            for (int i = 0; i < nVacuumJudgeTimes; i++)
            {
                double vacuumValue = GetChuckVacuumValue();

                // Learns the held-wafer reading only while none is stored and only on above-limit
                // checks; with default limits a reading of 900 is kept, while 1300 or 400 is not.
                if (Math.Abs(mVacuumOpenValue) < 0.0001 && greaterThanSpecifiedValue)
                {
                    if (mVacuumCloseValueLimit < vacuumValue && vacuumValue < mVacuumOpenValueLimit)
                        mVacuumOpenValue = vacuumValue;

                    Log.WriteIfEnabled(LogCategory.Information, mSource, string.Format("Refresh Vacuum-Open-Value {0}", mVacuumOpenValue));
                }
                Log.WriteIfEnabled(LogCategory.Information, mSource, "VacuumValue now is [{0}], Vacuum value limit is [{1}], need greater than limit :[{2}]", vacuumValue, vacuumValueLimit, greaterThanSpecifiedValue);

                if (greaterThanSpecifiedValue)
                {
                    if (vacuumValue > vacuumValueLimit)
                    {
                        conditionMet = true;
                        break;
                    }
                }
                else
                {
                    if (vacuumValue < vacuumValueLimit)
                    {
                        conditionMet = true;
                        break;
                    }
                }
                System.Threading.Thread.Sleep(nJudgeSleepTime);
            }

            return conditionMet;
        }

        /// <summary>
        /// Reports gripper state and, when the gripper is closed, the exchange pin bits. With
        /// canPerformMove it may first lower Z to zDownPos so the pins can be read, then return Z
        /// to where it started.
        /// </summary>
        private WaferStageStatus GetPositionAndGripperSensor(bool canPerformMove = false)
        {
            WaferStageStatus status = new WaferStageStatus();
            WaferStageStatus sensor = new WaferStageStatus();
            double startPosition = 0;

            // An open gripper skips the sensors entirely and reports both positions as empty.
            status.GripperClose = GetGripperCloseStatus();

            if (status.GripperClose)
            {
                if (canPerformMove)
                {
                    startPosition = mChannel.GetFPosition(mAX[(int)Axis.Z]);

                    // Heights come from the SWAP_wafer branch under mMcBranch, so DownloadMC or
                    // GetMoveParams must have set it.
                    double zDownPos = double.Parse(mMcBranch.FindBranch("SWAP_wafer").GetParameter("z_down_pos").Value);
                    double LoadPos = double.Parse(mMcBranch.FindBranch("SWAP_wafer").GetParameter("z_load_pos").Value);
                    double LoadUpPos = double.Parse(mMcBranch.FindBranch("SWAP_wafer").GetParameter("z_load_up_pos").Value);
                    // Z is lowered only when it sits strictly between z_load_pos + 0.1 and
                    // z_load_up_pos + 0.1 and no wafer is detected; that presence check may open
                    // the vacuum.
                    if (startPosition > LoadPos + 0.1 && startPosition < LoadUpPos + 0.1)
                        if (!this.JudgeWaferExistOnStage())
                            AxisMovePosition(Axis.Z, zDownPos);
                }
                sensor = GetExchangePositionSensor();

                status.WaferLoadPosExist = sensor.WaferLoadPosExist;
                status.WaferUnLoadPosExist = sensor.WaferUnLoadPosExist;

                // Z is moved back only if it now differs from the start by more than 0.001, so a
                // call that never lowered Z causes no motion.
                if (canPerformMove)
                    if (Math.Abs(mChannel.GetFPosition(mAX[(int)Axis.Z]) - startPosition) > 1e-3)
                         AxisMovePosition(Axis.Z, startPosition);
            }
            else
            {
                status.WaferLoadPosExist = false;
                status.WaferUnLoadPosExist = false;
            }

            return status;
        }

        /// <summary>
        /// Decodes input word 0 as a gripper code: 0x5A means open, 0xA5 means closed.
        /// </summary>
        private bool GetGripperCloseStatus()
        {
            int inputData = ReadDigitalInput(0);
            // Any other pattern is reported as closed, after logging that the gripper is not in
            // position.
            bool closed = true;
            switch (inputData)
            {
                case 0x5A:      // gripper open
                    closed = false;
                    break;
                case 0xA5:      // gripper close
                    closed = true;
                    break;
                default:
                    Log.WriteIfEnabled(LogCategory.Information, mSource, "Gripper is not in position");
                    break;
            }

            return closed;
        }

        /// <summary>
        /// Chuck vacuum is analog input 0; a higher raw value is treated as a held wafer by the
        /// presence checks.
        /// </summary>
        private double GetChuckVacuumValue()
        {
            return ReadInput((byte)0);
        }

        private double GetFactoryVacuumValue()
        {
            return ReadInput((byte)Regulator.FactoryVacuum);
        }

        private double GetFactoryPressureValue()
        {
            return ReadInput((byte)Regulator.FactoryPressure);
        }

        /// <summary>
        /// Sets the vacuum bit on the D0Vac output board through the read-modify-write in
        /// WriteOutput.
        /// </summary>
        private void TurnVacuumOpen()
        {
            WriteOutput((byte)OutputDigitalBoard.D0Vac, (byte)DOutputP0Bit.VacuumUp, true);
        }

        private void TurnVacuumClose()
        {
            WriteOutput((byte)OutputDigitalBoard.D0Vac, (byte)DOutputP0Bit.VacuumUp, false);
        }

        /// <summary>
        /// Waits up to 10 s for Rz to stop, then, if its feedback lies outside (-360, 0], folds it
        /// with MathLib.StdRz0ToN360 and writes that back as the feedback position. The axis does
        /// not move; only its reading is rebased.
        /// </summary>
        private void RzRangeStandardize()
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "RzRangeStandardize ---->>>");
            int timeout = 10000;
            // Rebasing while the axis moves would shift the reading mid-profile, so motion must
            // end first.
            mChannel.WaitMotionEnd(mAX[(int)Axis.Rz], timeout);
            double currentPosition = mChannel.GetFPosition(mAX[(int)Axis.Rz]);
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Current Position:{0}", currentPosition);
            if (currentPosition > 0 || currentPosition <= -360)
            {
                // Not In Predefined Rz Range
                MathLib.StdRz0ToN360(ref currentPosition);
                mChannel.SetFPosition(mAX[(int)Axis.Rz], currentPosition);
                Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Set Position:{0}", currentPosition);
            }
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "RzRangeStandardize ---<<<");
        }

        /// <summary>
        /// Turns an Rz target in (-360, 0] into the relative distance from current feedback that
        /// travels at most 180 degrees. Targets outside that band throw an exception carrying the
        /// code as text.
        /// </summary>
        private double RzRouterStandardize(double targetPos)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "RzRouterStandardize(TargetPos:{0}) --->>> ", targetPos);
            
            if (targetPos <= -360 || targetPos > 0.0)
            {
                int errorCode = 0x12001;
                string message = "Message:The position value is out of range.\n";
                message += "Message:The Rz Range is (-360, 0]\n";
                message += "Message:The position user specify is " + targetPos.ToString() + ".\n";
                message += "Message:Please check your position entered whether it is wrong. ";
                message += string.Format("ErrorCode:{0:x}", errorCode);
                Log.WriteIfEnabled(LogCategory.Fatal, "RzRouterStandardize", message);
                throw new Exception(errorCode.ToString());
            }

            double startPos = mChannel.GetFPosition(mAX[(int)Axis.Rz]);

            double distance = targetPos - startPos;
            // Example: feedback -350, target -10 gives 340, which becomes -20; the axis passes
            // -360 and RzRangeStandardize later rebases the reading.
            if (Math.Abs(distance) > 180)
            {
                if (distance > 0)
                    distance -= 360;
                else
                    distance += 360;
            }

            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "RzRouterStandardize ---<<< (distance:{0})", distance);
            return distance;
        }

        /// <summary>
        /// Turns a caller's buffer number into the enum, using ACSC_NONE, the global scope, for any
        /// number not defined in ProgramBuffer.
        /// </summary>
        private ProgramBuffer IntConvertToProgramBufferEnum(int i)
        {
            if (Enum.IsDefined(typeof(ProgramBuffer), i))
            {
                return (ProgramBuffer)i;
            }
            else
                return ProgramBuffer.ACSC_NONE;
        }

        /// <summary>
        /// Stops buffers 1 through 9; buffer 0 is left alone. A failing stop rethrows and leaves
        /// the remaining buffers unstopped.
        /// </summary>
        private void StopAllBuffer()
        {
            for (int i = 1; i < 10; i++)
            {
                StopBuffer(i);
            }
        }
        /// <summary>
        /// Stops the buffer if it is running, runs it from the label or from its start when the
        /// label is null or empty, and optionally blocks until it ends or times out.
        /// </summary>
        public void ExecuteBuffer(int bufferNo, int waitMillSeconds, bool wait = true, string label = null)
        {

            try
            {
                if ((mChannel.GetProgramState((ProgramBuffer)bufferNo) & ProgramStates.ACSC_PST_RUN) != 0)
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);

                if (string.IsNullOrEmpty(label))
                {
                    mChannel.RunBuffer((ProgramBuffer)bufferNo, null);
                }
                else
                {
                    mChannel.RunBuffer((ProgramBuffer)bufferNo, label);
                }
                // With wait false the method returns once the program starts, and completion must
                // be checked elsewhere.
                if (wait) mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, waitMillSeconds);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
        }

        /// <summary>
        /// Starts the position event generator already set up on the axis by SetPEG.
        /// </summary>
        public void StartPEG(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "StartPEG  --->>>");
            try
            {
                mChannel.StartPegNT(mAX[(int)ax]);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "StartPEG ---<<<");
        }

        /// <summary>
        /// Sets up incremental position events on the axis: 0.5 as the pulse width, first event at
        /// pos, then every interval up to lastPoint. It then waits up to 5 s for the generator to
        /// report ready.
        /// </summary>
        public void SetPEG(double pos, double interval, double lastPoint, Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "SetPEG  --->>>");

            try
            {
                mChannel.PegIncNT(MotionFlags.ACSC_AMF_WAIT, mAX[(int)ax], 0.5, pos, interval, lastPoint, -1, -1);
                int waitmilliseconds = 5000;

                mChannel.WaitPegReadyNT(mAX[(int)ax], waitmilliseconds);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "SetPEG ---<<<");
        }

        /// <summary>
        /// Stops the position event generator on the axis.
        /// </summary>
        public void StopPEG(Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "StopPEG  --->>>");

            try
            {
                mChannel.StopPegNT(mAX[(int)axis]);
            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "StopPEG ---<<<");
        }

        /// <summary>
        /// Sends all listed axes in one synchronized absolute move, then waits up to 10 s for each
        /// in list order. Unlike Move2Point, Rz goes to its absolute target without range checks or
        /// shortest-route conversion, and is rebased after it stops.
        /// </summary>
        public void Move2Point4Stress(List<MotionParam> Params)
        {
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Move2Point4Stress  --->>>");

            // Axis and target arrays are sized to the list, so element i of both refers to
            // Params[i].
            ACS.SPiiPlusNET.Axis[] vaxis = new ACS.SPiiPlusNET.Axis[Params.Count];
            double[] vTarget = new double[Params.Count];
            try
            {
                int timeout;

                for (int i = 0; i < Params.Count; i++)
                {
                    ACS.SPiiPlusNET.Axis axisEnum = mAX[(int)Params[i].Ax];

                    // Check Axis State
                    if (Params[i].Ax != Axis.Rz)
                    {
                        double destination = Params[i].Pos;
                        if (!StatusJudge(Params[i].Ax))
                        {
                            string message = "Message:The status of Axis " + Params[i].Ax.ToString() + " is false .\n";
                            Log.WriteIfEnabled(LogCategory.Error, string.Format("Move2Point-Axis{0}", Params[i].Ax), message);
                            throw new DeviceException(ErrorCode.PARAMETER_INVALID.ToString(), (int)ErrorCode.PARAMETER_INVALID);

                        }
                        if (destination > mAxisRange[(int)Params[i].Ax].Max || destination < mAxisRange[(int)Params[i].Ax].Min)
                        {
                            string message = "Message:The position value is out of range.\n";
                            message += "Message:The range of Axis " + Params[i].Ax.ToString() + " is " + mAxisRange[(int)Params[i].Ax].Min.ToString() + " to " + mAxisRange[(int)axisEnum].Max.ToString() + ".\n";
                            message += "Message:The position user specify is " + destination.ToString() + ".\n";
                            message += "Message:Please check your position entered whether it is wrong. ";
                            message += string.Format("ErrorCode:{0:x}", (int)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);
                            Log.WriteIfEnabled(LogCategory.Error, "AxisMovePosition", message);
                            throw new DeviceException(ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE.ToString(), (int)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);

                        }
                    }

                    vaxis[i] = mAX[(int)Params[i].Ax];
                    vTarget[i] = Params[i].Pos;
                    Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Move Axis {0}, Target Position:{1}", Params[i].Ax.ToString(), vTarget[i]);
                }
                // One multi-axis command: every axis starts together, and a check failure above
                // prevents any motion.
                mChannel.ToPointMAsync(MotionFlags.ACSC_NONE, vaxis, vTarget);
                timeout = 5000;
                for (int i = 0; i < Params.Count; i++)
                {
                    ACS.SPiiPlusNET.Axis axisEnum = mAX[(int)Params[i].Ax];

                    mChannel.WaitMotionEnd(axisEnum, timeout * 2);
                    mChannel.EndSequence(axisEnum);
                    if (Params[i].Ax == Axis.Rz)
                    {
                        RzRangeStandardize();

                    }

                }

            }
            catch (ACSException ex)
            {
                ErorMsg(ex);
            }
            catch (Exception ex)
            {
                ErorMsg(ex);
            }
            Log.WriteIfEnabled(LogCategory.Debug, "WaferStage", "Move2Point4Stress ---<<<");
        }
        /// <summary>
        /// Logs enable state, reference and feedback position, and motor state for axes 0 to 3,
        /// repeated five times 10 ms apart, to capture axis state around a COM failure.
        /// </summary>
        private void ReadErrorStatus()
        {

            string message = null;
            for (int i = 0; i < 5; i++)
            {

                for (int i1 = 0; i1 < 4; i1++)
                {
                    string axisName = "Axis." + ((Axis)i1).ToString();
                    message = axisName + "'s Enable Status is ";
                    message += Convert.ToBoolean(mChannel.GetMotorState(mAX[i1]) & MotorStates.ACSC_MST_ENABLE).ToString();

                    Log.WriteIfEnabled(LogCategory.Information, mSource, message);
                    message = axisName + "'s SetPosition Status is ";
                    message += mChannel.GetRPosition(mAX[i1]).ToString();
                    Log.WriteIfEnabled(LogCategory.Information, mSource, message);

                    message = axisName + "'s ActualPosition Status is ";
                    message += mChannel.GetFPosition(mAX[i1]).ToString();
                    Log.WriteIfEnabled(LogCategory.Information, mSource, message);

                    message = axisName + "'s MotorStates Status is ";
                    var motorState = mChannel.GetMotorState(mAX[i1]);
                    message += motorState.ToString();

                    Log.WriteIfEnabled(LogCategory.Information, mSource, message);

                }
                System.Threading.Thread.Sleep(10);
            }
        }
        #region ErrorMessage
        /// <summary>
        /// Logs the failure with the COM HRESULT after sampling axis state, then throws a new
        /// Exception whose message is the hex error code and whose inner exception is the original.
        /// </summary>
        private void ErorMsg(System.Runtime.InteropServices.COMException ex)
        {
            ReadErrorStatus();

            string message = "Error from " + ex.Source + "\n";
            message = message + ex.Message + "\n";
            message = message + "HRESULT:" + string.Format("0x{0:X}", ex.ErrorCode);
            Log.WriteIfEnabled(LogCategory.Fatal, mSource, message);
            throw new Exception(string.Format("0x{0:X}", ex.ErrorCode), ex);
        }

        /// <summary>
        /// Logs the ACS error code and exception details, then wraps it in an Exception whose
        /// message is the hex code, so callers see the code without unwrapping.
        /// </summary>
        private void ErorMsg(ACSException ex)
        {
            string message = "Error from " + ex.Source + "\n";
            message = message + ex.Message + "\n";
            message = message + "HRESULT:" + string.Format("0x{0:X}", ex.ErrorCode);
            Log.WriteIfEnabled(LogCategory.Fatal, mSource, message);
            Log.WriteExceptionCatch(mSource, ex);
            throw new Exception(string.Format("0x{0:X}", ex.ErrorCode), ex);
        }

        /// <summary>
        /// Logs the message and source, then rethrows the same exception object; catches elsewhere
        /// rely on this overload always ending in a throw.
        /// </summary>
        private void ErorMsg(Exception ex)
        {
            string message = "Error from " + ex.Source + "\n";
            message = message + ex.Message + "\n";
            message = message + "HRESULT:" + string.Format("0x{0:X}", ex.Message);
            Log.WriteIfEnabled(LogCategory.Fatal, mSource, message);
            throw ex;
        }
        #endregion
    }
}
