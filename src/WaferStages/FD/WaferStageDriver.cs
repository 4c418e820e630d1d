/*
 * Drives a four-axis wafer stage (X, Y, Z, Rz) through an ACS SPiiPlus controller channel,
 * together with the chuck vacuum, gripper, position sensors and light tower that are wired to
 * controller digital I/O. Callers connect first and then call Initialize, which loads axis ranges
 * and move parameters from configuration (mAxisRange, mMcBranch) and runs controller program
 * buffers. Motion and status methods rely on that state. Every Equipment.Axis is translated to a
 * controller axis number by IMtoFD before any channel call. Wafer presence is inferred by polling
 * the chuck vacuum against thresholds, and Rz feedback is kept normalised after moves. Failures
 * are logged and rethrown through the ErorMsg overloads.
 */
using ACS.SPiiPlusNET;
using Cimetrix.CimControlFramework.Configuration;
using Cimetrix.Library;
using TALTALOR.Common.Base;
using TALTALOR.Common.Equipment;
using TALTALOR.Common.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Axis = TALTALOR.Common.Equipment.Axis;
using Equipment = TALTALOR.Common.Equipment;

namespace TALTALOR.Peripheral.Norlerio.WaferStages.FD
{
    /// <summary>
    /// 旋片平台設備控制器實作
    /// </summary>
    public class WaferStageDriver : WaferStageDriverInterface
    {
        /// <summary>
        /// Only LightTowerChangeSignal takes this lock, so concurrent light tower requests apply
        /// one at a time; no other method here uses it.
        /// </summary>
        private Object mLock = new Object();
        private string mSource = "WaferStageDriver";
        /// <summary>
        /// Per-axis travel limits, indexed by (Int32)Equipment.Axis and not by controller axis
        /// number. DownloadMC fills them, and absolute and relative moves check against them. Until
        /// DownloadMC runs, each entry holds whatever a new Range contains.
        /// </summary>
        private Range[] mAxisRange;
        /// <summary>
        /// Controller axis handles, indexed by the number IMtoFD returns. Indices 0 to 5 are
        /// controller axes and index 6 is ACSC_NONE, which is where Axis.ALL and unknown values
        /// land.
        /// </summary>
        private ACS.SPiiPlusNET.Axis[] mAX;
        /// <summary>
        /// The single controller connection that every hardware call goes through. It is created in
        /// the constructor but can be used only after ConnectServer has opened it.
        /// </summary>
        private ACS.SPiiPlusNET.Api mChannel;
        /// <summary>
        /// Configuration branch holding range, control and move parameters. DownloadMC sets it and
        /// GetMoveParams replaces it. SetMoveMode and GetPositionAndGripperSensor read it, so it
        /// must be set before either of them runs.
        /// </summary>
        private Branch mMcBranch;

        #region
        public bool mCheck;
        public bool mWaferExist = false;
        /// <summary>
        /// Offset and factor that GetSafeStatus uses to convert the raw factory vacuum reading. The
        /// constructor replaces both defaults with configured values.
        /// </summary>
        public double mVacuumOffset = 0.0;
        public double mVacuumFactor = 0.0;
        public double mFactoryPressureFactor = 0.0;
        public double mFactoryPressureOffset = 0.0;
        /// <summary>
        /// Chuck vacuum reading latched by GetInitOpenValue while no wafer holds the chuck. A value
        /// within 0.0001 of zero means nothing has been latched yet, and mVacuumOpenValueLimit is
        /// then used as the wafer threshold instead.
        /// </summary>
        public double mVacuumOpenValue = 0.0;
        public double mVacuumOpenValueLimit = 0.0;
        /// <summary>
        /// When true, GetChuckVacuumValue returns the raw sensor reading. When false, it applies
        /// mVacuumSensorFactor and mVacuumSensorOffset. The constructor replaces this field default
        /// with the configured value, whose own default is false.
        /// </summary>
        public bool mIsVacuumIncrease = true;
        public double mVacuumSensorFactor = 1.0;
        public double mVacuumSensorOffset = 1000.0;
        /// <summary>
        /// Reading below which the chuck counts as released. JudgeWaferUnloadSuccessIM polls for
        /// it, and GetInitOpenValue uses it as the lower bound of a valid open value.
        /// </summary>
        public double mVacuumCloseValueLimit = 0.0;
        /// <summary>
        /// Margin added to a latched open value to form the wafer threshold. With 0.2 and a latched
        /// 800, the threshold becomes 800 * 1.2 = 960.
        /// </summary>
        public double mVacuumOpenWithWaferIncreasePercent = 0.0;
        private double mTargradZHigh = 0.005;
        private double mTargradZNormal = 0.0015;
        private double mRzNotchToZeroOffset = 0.0;
        private int mWaitGripperCloseTime = 0;
        private int mWaitGripperOpenTime = 0;
        private Stopwatch mAutoLoadUseTime = new Stopwatch();
        private Stopwatch mPrepareLoadUseTime = new Stopwatch();
        private Stopwatch mAutoUnLoadUseTime = new Stopwatch();
        private Stopwatch mPrepareUnLoadUseTime = new Stopwatch();
        private Stopwatch mFirstOrientationUseTime = new Stopwatch();
        private Stopwatch mSecondOrientationUseTime = new Stopwatch();
        /// <summary>
        /// Recreated on every OrientationAndStress call and used to log that call's run time in
        /// milliseconds.
        /// </summary>
        private Stopwatch mTotalOrientationUseTime = new Stopwatch();
        private Stopwatch mWaferExchangeUseTime = new Stopwatch();
        /// <summary>
        /// Controller program buffer that OrientationAndStress runs for both the Orientation and
        /// the Stress labels.
        /// </summary>
        private int mACSPLCenteringAndOrientationBufferNo = 2;
        /// <summary>
        /// Stress-mode motion values for X, loaded by GetMoveParams. CalcStartPositionOffSet then
        /// replaces the velocity, and SetMoveMode writes mXVEL as the X VEL in the two Stress
        /// modes. The order of calls therefore decides which velocity reaches the controller.
        /// </summary>
        private double mXVEL = 0.0;
        private double mXACC = 0.0;
        private double mXDEC = 0.0;
        private double mXJERK = 0.0;
        private double mXKDEC = 0.0;
        /// <summary>
        /// Same as the X values but for Rz. StressMeasure also passes mRzVEL to the controller as
        /// Rz_Stress_vel.
        /// </summary>
        private double mRzVEL = 0.0;
        private double mRzACC = 0.0;
        private double mRzDEC = 0.0;
        private double mRzJERK = 0.0;
        private double mRzKDEC = 0.0;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Reads calibration and threshold settings from the configuration service, each with the
        /// default shown, then builds the range table, the axis table and the channel object. No
        /// connection is opened here; ConnectServer must run before any hardware call.
        /// </summary>
        public WaferStageDriver()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Constructor --->>>");
            mCheck = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<bool>("ECS.WS.Check", true);
            mVacuumOffset = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("System.Vacuum.offset", 388);
            mVacuumFactor = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("System.Vacuum.factor", 15.6);
            mFactoryPressureFactor = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("System.Pressure.factor", 17);
            mFactoryPressureOffset = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("System.Pressure.offset", 395);
            mVacuumOpenValueLimit = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("ECS.WS.SWAP_wafer.vacuum_open_value", 1200);
            mVacuumCloseValueLimit = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("ECS.WS.SWAP_wafer.vacuum_close_value", 500);
            mVacuumOpenWithWaferIncreasePercent = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("ECS.WS.SWAP_wafer.vacuum_open_increase_percent", 0.2);

            // These overloads infer their type from the default argument, so they return bool and
            // double the same way the generic calls above do.
            mIsVacuumIncrease = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.IsVacuumUpValueIncrease", false);
            mVacuumSensorFactor = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.VacuumSensorFactor", 1.0);
            mVacuumSensorOffset = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue("ECS.WS.SWAP_wafer.VacuumSensorOffset", 1000.0);

            mRzNotchToZeroOffset = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("ECS.WS.RzNotchToZeroOffset", -68.0656);
            mTargradZNormal = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("ECS.WS.TargradZNormal", 0.0020);
            mTargradZHigh = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<double>("ECS.WS.TargradZHigh", 0.0050);
            /*gripper sleep time settings*/
            mWaitGripperCloseTime = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<int>("ECS.WS.SWAP_wafer.WaitGripperCloseTime", 0);
            mWaitGripperOpenTime = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<int>("ECS.WS.SWAP_wafer.WaitGripperOpenTime", 0);

            try
            {
                // Four ranges, one per Equipment.Axis value other than ALL. DownloadMC writes Min
                // and Max into them in place.
                mAxisRange = new Range[]{
                            new Range(),
                            new Range(),
                            new Range(),
                            new Range(),
                        };
                // Seven entries, so every IMtoFD result, including 6 for ALL or an unknown axis,
                // is a valid index.
                mAX = new ACS.SPiiPlusNET.Axis[] { ACS.SPiiPlusNET.Axis.ACSC_AXIS_0, ACS.SPiiPlusNET.Axis.ACSC_AXIS_1, ACS.SPiiPlusNET.Axis.ACSC_AXIS_2, ACS.SPiiPlusNET.Axis.ACSC_AXIS_3, ACS.SPiiPlusNET.Axis.ACSC_AXIS_4, ACS.SPiiPlusNET.Axis.ACSC_AXIS_5, ACS.SPiiPlusNET.Axis.ACSC_NONE };
                mChannel = new ACS.SPiiPlusNET.Api();
            }
            catch (COMException e)
            {
                // Every ErorMsg overload ends by throwing, so a failure here leaves the
                // constructor as an exception rather than producing a half-built driver.
                ErorMsg(e);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Constructor ---<<<");
        }
        #endregion

        #region 連線控制 Connected

        /// <summary>
        /// 連線設備
        /// </summary>
        /// <param name="connectstr"></param>
        public void ConnectServer(string connectstr)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Connect --->>>");
            try
            {
                int port = 701;

                // Opens a TCP link to the controller at the given address on port 701. An ACS
                // failure reaches the caller as a plain Exception whose message is the error code
                // in hex, with the ACSException kept as InnerException.
                mChannel.OpenCommEthernetTCP(connectstr, port);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Connect ---<<<");
        }

        /// <summary>
        /// 與設備中斷連線
        /// </summary>
        public void DisconnectServer()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Disconnect --->>>");
            try
            {
                // Closes only the link. Axis enable state and running buffers are left as they
                // are, unlike Terminate.
                mChannel.CloseComm();
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Disconnect ---<<<");
        }
        #endregion

        #region 設備初始化 Initialization
        /// <summary>
        /// 初始化MC
        /// </summary>
        /// <param name="mcBranch"></param>
        public void DownloadMC(Branch mcBranch)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "DownloadMC --->>>");
            mMcBranch = mcBranch;
            try
            {
                // Walks the Equipment.Axis values from AxisY up to, but not including, ALL, so
                // AxisY must be the lowest of the four and ALL must follow them. For each it reads
                // lower_boundary and upper_boundary from the per-axis branch. A missing branch or
                // parameter throws, and the generic catch logs and rethrows it.
                for (Axis ax = Axis.AxisY; ax < Axis.ALL; ax++)
                {

                    mAxisRange[(Int32)ax].Min = Double.Parse(mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.axis_range.{0}", ax.ToString())).GetParameter("lower_boundary").Value);
                    mAxisRange[(Int32)ax].Max = Double.Parse(mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.axis_range.{0}", ax.ToString())).GetParameter("upper_boundary").Value);
                }
                // Pushes the Transport-mode control and move parameters to the controller now that
                // mMcBranch is set. SetMoveMode cannot run before that.
                SetMoveMode(MoveMode.Transport);
            }
            catch (COMException e)
            {
                ErorMsg(e);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                // Exceptions from the nested calls arrive here already wrapped by ErorMsg as plain
                // Exception, and are logged and rethrown unchanged.
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "DownloadMC ---<<<");
        }

        /// <summary>
        /// 設備初始化 (使能所有軸向)
        /// </summary>
        public void Initialize()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Initialize --->>>");

            try
            {
                // Stops controller buffers 1 to 9 before anything is reloaded, so no program is
                // still running during setup.
                StopAllBuffer();

                // Loads the ECS.WS branch and hands it to DownloadMC, which sets the axis ranges
                // and the Transport parameters.
                Branch stageControlBranch = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetBranch("ECS.WS");
                DownloadMC(stageControlBranch);
                // Turns the vent off and the vacuum on, then pauses 400 ms so the chuck reading
                // has settled before the wafer check.
                TurnVentOff();
                TurnVacuumOpen();
                System.Threading.Thread.Sleep(400);

                // message starts as null; string concatenation treats null as empty, so the first
                // += yields just the new text.
                string message = null;
                // JudgeWaferExistOnStage may reopen the vacuum and poll it, and closes it again
                // when no wafer is found. Only the wafer-present case is logged.
                if (JudgeWaferExistOnStage())
                {
                    message += string.Format("Message:Wafer On Stage. \n");
                    message += string.Format("Message:The value of vacuum is {0}.\n", GetChuckVacuumValue().ToString());
                    message += string.Format("Message:The value of vacuum without wafer is {0}.\n", mVacuumCloseValueLimit.ToString());
                    Log.WriteIfEnabled(LogCategory.MESSAGE, mSource, message);
                }

                // Buffers 9 and 12 are started without waiting and keep running. Buffers 6, 1 and
                // 8 then run one after another, each waited for: 6 is allowed up to 300000 ms, the
                // others 10000 ms. Buffer 12 lies outside the 1 to 9 range that StopAllBuffer
                // covers, which is why the catch blocks stop it separately.
                ExecuteBuffer(9, 10000, false);
                ExecuteBuffer(12, 10000, false);
                ExecuteBuffer(6, 300000);
                ExecuteBuffer(1, 10000);
                ExecuteBuffer(8, 10000);

                // Closes the channel's log file, history buffer and message buffer once the
                // start-up sequence has run.
                mChannel.CloseLogFile();
                mChannel.CloseHistoryBuffer();
                mChannel.CloseMessageBuffer();
            }
            catch (ACSException e)
            {
                // On failure, every buffer this method may have started is stopped, 1 to 9 and
                // then 12, before the error is logged and rethrown.
                StopAllBuffer();
                StopBuffer(12);
                ErorMsg(e);
            }
            catch (Exception e)
            {
                StopAllBuffer();
                StopBuffer(12);
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Initialize ---<<<");
        }

        /// <summary>
        /// 設備中止 (除能所有軸向)
        /// </summary>
        public void Terminate()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Terminate --->>>");
            try
            {
                Int32 timeout = 5000;
                // Disables every motor, then waits up to 5000 ms per axis for each Equipment.Axis
                // except ALL to report disabled. A timeout raises an ACSException that is rethrown
                // as Exception, so StopAllBuffer is not reached.
                mChannel.DisableAll();

                foreach (Equipment.Axis ax in Enum.GetValues(typeof(Equipment.Axis)))
                {
                    if (ax == Equipment.Axis.ALL)
                        continue;
                    mChannel.WaitMotorEnabled(mAX[(Int32)IMtoFD(ax)], 0, timeout);
                }
                StopAllBuffer();
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Terminate ---<<<");
        }

        #endregion

        #region 基礎功能 Low-level functions
        /// <summary>
        /// 取得設備狀態
        /// </summary>
        /// <returns></returns>
        public WaferStageStatus GetStatus()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "GetStatus --->>>");

            WaferStageStatus status = new WaferStageStatus();
            try
            {
                // Collects axis states and sensors first. The load and unload flags are then
                // replaced by GetPositionAndGripperSensor(true), which, with the gripper closed,
                // may lower Z to read the sensors and move it back. This status call can therefore
                // move the stage.
                status = GetWaferStatusWithoutMove();
                WaferStageStatus positionSensorStatus = new WaferStageStatus();
                positionSensorStatus = GetPositionAndGripperSensor(true);
                status.WaferLoadPosExist = positionSensorStatus.WaferLoadPosExist;
                status.WaferUnLoadPosExist = positionSensorStatus.WaferUnLoadPosExist;

            }
            catch (COMException e)
            {
                ErorMsg(e);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "GetStatus ---<<< ");
            return status;
        }

        /// <summary>
        /// 取得設備狀態詢問
        /// </summary>
        /// <returns></returns>
        public WaferStageStatus GetSafeStatus()
        {
            WaferStageStatus status = new WaferStageStatus();
            try
            {
                // One read of the D1Fan input word serves the fan, door and robot checks below, so
                // all three describe the same instant.
                Int32 digitalInputValue = ReadDigitalInput((Byte)InputDigitalBoard.D1Fan);
                Int32 tempValue = 0;

                /******Check Fan*******/
                tempValue = (Int32)Equipment.Sensor.LeftExhaustFan | (Int32)Equipment.Sensor.RightExhaustFan;
                // Masks both fan bits and sets the flags for each combination. When neither bit is
                // set, no case matches and both flags keep the value a new WaferStageStatus holds.
                Int32 fan = tempValue & digitalInputValue;
                switch (fan)
                {
                    case (Int32)Equipment.Sensor.LeftExhaustFan:
                        status.LeftFan = true;
                        status.RightFan = false;
                        break;
                    case (Int32)Equipment.Sensor.RightExhaustFan:
                        status.LeftFan = false;
                        status.RightFan = true;
                        break;
                    case (Int32)Equipment.Sensor.LeftExhaustFan | (Int32)Equipment.Sensor.RightExhaustFan:
                        status.LeftFan = true;
                        status.RightFan = true;
                        break;
                }

                /******Check Door*******/
                tempValue = (Int32)Equipment.Sensor.LeftDoor | (Int32)Equipment.Sensor.RightDoor;
                // Same two-bit decoding as the fans, applied to the left and right door bits.
                Int32 door = tempValue & digitalInputValue;
                switch (door)
                {
                    case (Int32)Equipment.Sensor.LeftDoor:
                        status.LeftDoorOpen = true;
                        status.RightDoorOpen = false;
                        break;
                    case (Int32)Equipment.Sensor.RightDoor:
                        status.LeftDoorOpen = false;
                        status.RightDoorOpen = true;
                        break;
                    case (Int32)Equipment.Sensor.LeftDoor | (Int32)Equipment.Sensor.RightDoor:
                        status.LeftDoorOpen = true;
                        status.RightDoorOpen = true;
                        break;
                }

                tempValue = (Int32)Equipment.Sensor.Robot;
                Int32 blade = tempValue & digitalInputValue;
                // The robot bit is inverted: bit set gives RobotExist false, bit clear gives true.
                if (blade == (Int32)Equipment.Sensor.Robot)
                    status.RobotExist = false;
                else
                    status.RobotExist = true;

                Double result = ReadVacuumSensor(0);
                // Raw A_IN channel 0 converted by a fixed linear formula, independent of the
                // factor and offset GetChuckVacuumValue applies. Raw 6553.4 gives (2 - 1) * 50 -
                // 100 = -50; raw 0 gives (0 - 1) * 50 - 100 = -150.
                status.ChuckVacuum = ((result / 3276.7) - 1) * 50 - 100;

                Double factoryVacuum = GetFactoryVacuumValue();
                // Example with the constructor defaults 388 and 15.6: a raw reading of 232 gives
                // (388 - 232) / 15.6 = 10. A zero factor would give infinity, not an exception.
                status.FactoryVacuum = (mVacuumOffset - factoryVacuum) / mVacuumFactor;

                Double factoryPressure = GetFactoryPressureValue();
                // Example with the defaults 395 and 17: a raw reading of 429 gives (429 - 395) /
                // 17 = 2.
                status.FactoryPressure = (factoryPressure - mFactoryPressureOffset) / mFactoryPressureFactor;

                #region Check position including gripper
                WaferStageStatus posiionSensorStatus = new WaferStageStatus();
                // Called without movement, so Z stays where it is and the load and unload flags
                // come from the sensors at the current height.
                posiionSensorStatus = GetPositionAndGripperSensor();
                status.GripperClose = posiionSensorStatus.GripperClose;
                status.WaferLoadPosExist = posiionSensorStatus.WaferLoadPosExist;
                status.WaferUnLoadPosExist = posiionSensorStatus.WaferUnLoadPosExist;
                #endregion

            }
            catch (COMException e)
            {
                ErorMsg(e);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }

            return status;
        }
        /// <summary>
        ///  取得確認是否有WaferStage議題的Sensor是否已經觸發
        /// </summary>
        /// <returns></returns>
        public WaferStageStatus GetWaferStatusWithoutMove()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "GetWaferStatusWithoutMove --->>>");

            WaferStageStatus status = new WaferStageStatus();
            try
            {
                #region 取得軸向狀態
                // No axis is moved here, but JudgeWaferExistOnStage can switch the chuck vacuum
                // on, and back off when no wafer is found.
                status.WaferOnStage = JudgeWaferExistOnStage();

                // Axis.ALL is skipped. Each of the four axes is read through its controller
                // number: enable bit, reference (commanded) position, feedback position and
                // velocity.
                foreach (Axis ax in Enum.GetValues(typeof(Axis)))
                {
                    if (ax == Axis.ALL)
                        continue;
                    status.AxisSt[(Int32)ax].Enable = Convert.ToBoolean(mChannel.GetMotorState(mAX[IMtoFD(ax)]) & MotorStates.ACSC_MST_ENABLE);
                    status.AxisSt[(Int32)ax].SetPosition = mChannel.GetRPosition(mAX[IMtoFD(ax)]);
                    status.AxisSt[(Int32)ax].ActualPosition = mChannel.GetFPosition(mAX[IMtoFD(ax)]);
                    status.AxisSt[(Int32)ax].Velocity = mChannel.GetVelocity(mAX[IMtoFD(ax)]);
                }

                #endregion

                #region 取得Wafer重要狀態(Vacuum、Position、Gripper、等)

                // GetSafeStatus reads the I/O side, and its fields are copied over one by one,
                // leaving the axis entries filled above untouched.
                WaferStageStatus waferStatus = GetSafeStatus();

                status.LeftFan = waferStatus.LeftFan;
                status.RightFan = waferStatus.RightFan;
                status.LeftDoorOpen = waferStatus.LeftDoorOpen;
                status.RightDoorOpen = waferStatus.RightDoorOpen;
                status.RobotExist = waferStatus.RobotExist;
                status.ChuckVacuum = waferStatus.ChuckVacuum;
                status.FactoryVacuum = waferStatus.FactoryVacuum;
                status.FactoryPressure = waferStatus.FactoryPressure;
                status.GripperClose = waferStatus.GripperClose;
                status.WaferLoadPosExist = waferStatus.WaferLoadPosExist;
                status.WaferUnLoadPosExist = waferStatus.WaferUnLoadPosExist;
                #endregion
            }
            catch (COMException e)
            {
                ErorMsg(e);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "GetWaferStatusWithoutMove ---<<< ");

            return status;
        }

        /// <summary>
        /// Exchange一连串的
        /// </summary>
        /// <param name="status">暂定</param>
        /// <returns></returns>
        public WaferStageStatus GetWaferExchangeStatus(ExchangeStatus status)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "GetWaferStatusWithoutMove --->>>");
            WaferStageStatus stageStatus = new WaferStageStatus();
            try
            {
                // Only the listed exchange phases are handled. Any other value returns a fresh
                // WaferStageStatus with nothing read.
                switch (status)
                {
                    case ExchangeStatus.AutoLoading:
                    case ExchangeStatus.AutoUnLoading:
                    case ExchangeStatus.PrepareLoading:
                        // During automatic load and unload and during load preparation, only I/O
                        // and sensors are read; the vacuum valve is not touched and no axis moves.
                        stageStatus = GetSafeStatus();
                        break;

                    case ExchangeStatus.AutoUnLoadedInMechanism:
                        // May open the vacuum and poll for up to the configured number of load
                        // attempts before answering.
                        stageStatus.WaferOnStage = JudgeWaferExistOnStage();
                        break;
                    case ExchangeStatus.PreUnLoadUnLoadedInMechanism:
                        // WaferOnStage is true unless the chuck vacuum drops below
                        // mVacuumCloseValueLimit within the unload polling window (by default 5
                        // attempts, 70 ms apart).
                        stageStatus.WaferOnStage = !JudgeWaferUnloadSuccessIM();
                        break;
                    case ExchangeStatus.PreUnLoadUnLoadedInStage:
                        // Same inversion, but the release test compares against the open threshold
                        // (the latched value plus margin, or mVacuumOpenValueLimit) rather than
                        // the close limit.
                        stageStatus.WaferOnStage = !JudgeWaferUnloadSuccessSS();
                        break;
                }
            }
            catch (COMException e)
            {
                ErorMsg(e);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "GetWaferStatusWithoutMove ---<<< ");
            
            return stageStatus;
        }

        /// <summary>
        /// X、Y、Rz、Z軸同時移動方法
        /// </summary>
        /// <param name="Params"></param>
        public void Move2Point(List<MotionParam> Params)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Move2Point >> ()");
            try
            {

                Int32 timeout;

                // The first pass starts the moves without waiting. Non-Rz axes go to an absolute
                // target after the no-op, enable and range checks. Rz moves by the shortest
                // relative distance and has no range check. Axes started before a later parameter
                // throws are not halted by this method.
                for (int i = 0; i < Params.Count; i++)
                {
                    ACS.SPiiPlusNET.Axis ax = mAX[IMtoFD(Params[i].Ax)];

                    if (Params[i].Ax != Equipment.Axis.AxisRz)
                    {
                        // Skips an axis already within 0.00001 of its target. The skipped axis is
                        // still waited on in the second pass.
                        if (!JudgeMoveOrNotByDifferenceValue(Params[i].Ax, Params[i].Pos, false))
                            continue;

                        Double pos = Params[i].Pos;

                        // A disabled axis aborts the whole call with PARAMETER_INVALID. The
                        // DeviceException goes through the generic catch and ErorMsg, which
                        // rethrow it unchanged.
                        if (!StatusJudge(Params[i].Ax))
                        {
                            String errorStr = "Message:The status of Axis " + Params[i].Ax.ToString() + " is false .\n";
                            Log.WriteIfEnabled(LogCategory.ERROR, String.Format("Move2Point-Axis{0}", Params[i].Ax), errorStr);
                            throw new DeviceException(((Int32)ErrorCode.PARAMETER_INVALID).ToString());
                        }
                        if (pos > mAxisRange[(Int32)Params[i].Ax].Max || pos < mAxisRange[(Int32)Params[i].Ax].Min)
                        {
                            String errorStr = "Message:The position value is out of range.\n";
                            errorStr += "Message:The range of Axis " + Params[i].Ax.ToString() + " is " + mAxisRange[(Int32)Params[i].Ax].Min.ToString() + " to " + mAxisRange[(Int32)Params[i].Ax].Max.ToString() + ".\n";
                            errorStr += "Message:The position user specify is " + pos.ToString() + ".\n";
                            errorStr += "Message:Please check your position entered whether it is wrong. ";
                            errorStr += string.Format("ErrorCode:{0:x}", (Int32)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);
                            Log.WriteIfEnabled(LogCategory.ERROR, "AxisMovePosition", errorStr);
                            throw new DeviceException(((Int32)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE).ToString());
                        }
                        Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Move Axis {0}, Target Position:{1}", Params[i].Ax.ToString(), pos);
                        mChannel.ToPointAsync(MotionFlags.ACSC_NONE, ax, pos);
                    }
                    else
                    {
                        // Example: feedback -350 and target -10 give a distance of -20, not 340.
                        Double distance = RzRouterStandardize(Params[i].Pos);
                        if (!JudgeMoveOrNotByDifferenceValue(Params[i].Ax, distance, true))
                            continue;

                        Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Move Axis Rz, Relative distance:{0}", distance);
                        mChannel.ToPointAsync(MotionFlags.ACSC_AMF_RELATIVE, ax, distance);
                    }
                }

                // We can also wait couple second so that motion starts
                timeout = 5000;

                // any code that should be executed after motion started
                // for all axes

                for (int i = 0; i < Params.Count; i++)
                {
                    // The second pass waits on each requested axis in order, up to 10000 ms each,
                    // then ends its sequence so it holds in closed loop. Rz is normalised after
                    // its move ends.
                    ACS.SPiiPlusNET.Axis ax = mAX[IMtoFD(Params[i].Ax)];
                    Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", String.Format("Wait Axis {0} motion End", Params[i].Ax.ToString()));

                    // make the axis hold at the end of motion (with closed loop)
                    mChannel.WaitMotionEnd(ax, timeout * 2);

                    // end the sequance in order to remain in closed-loop
                    mChannel.EndSequence(ax);
                    Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", String.Format("Axis {0} motion is already end", Params[i].Ax.ToString()));

                    if (Params[i].Ax == Equipment.Axis.AxisRz)
                        RzRangeStandardize();
                }

                // Z is waited on again whether or not it was among the parameters, so a Z motion
                // started elsewhere also delays the return.
                Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Wait Axis Z motion end in the end.");
                mChannel.WaitMotionEnd(mAX[IMtoFD(Axis.AxisZ)], timeout * 2);
                mChannel.EndSequence(mAX[IMtoFD(Axis.AxisZ)]);
                Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Z Axis wait in the end is already end.");
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Move2Point ---<<<");
        }

        /// <summary>
        /// 單軸移動方法
        /// </summary>
        /// <param name="axis">X、Y、Rz、Z軸向</param>
        /// <param name="position">移動位置</param>
        public void AxisMovePosition(Equipment.Axis axis, double position)
        {
            Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "AxisMovePosition --->>> (Axis:{0} Position:{1})", axis.ToString(), position);

            // Returns quietly when the axis is already within 0.00001 of the target. The enable
            // and range checks below are skipped in that case.
            if (!JudgeMoveOrNotByDifferenceValue(axis, position, false))
            {
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "AxisMovePosition ---<<<");
                return;
            }
            // Enable and range failures throw before the try block, so they reach the caller as
            // DeviceException without passing through ErorMsg.
            if (!StatusJudge(axis))
            {
                String errorStr = "Message:The status of Axis " + axis.ToString() + " is false .\n";
                Log.WriteIfEnabled(LogCategory.ERROR, String.Format("Move2Point-Axis{0}", axis), errorStr);
                throw new DeviceException(((Int32)ErrorCode.PARAMETER_INVALID).ToString());
            }
            // For Rz, the absolute target is range-checked here, and AxisMoveRelative checks the
            // normalised destination again.
            if (position > mAxisRange[(Int32)axis].Max || position < mAxisRange[(Int32)axis].Min)
            {
                Int32 Code = 0x12001;
                String errorStr = "Message:The position value is out of range.\n";
                errorStr += "Message:The range of Axis " + axis.ToString() + " is " + mAxisRange[(Int32)axis].Min.ToString() + " to " + mAxisRange[(Int32)axis].Max.ToString() + ".\n";
                errorStr += "Message:The position user specify is " + position.ToString() + ".\n";
                errorStr += "Message:Please check your position entered whether it is wrong. ";
                errorStr += string.Format("ErrorCode:{0:x}", Code);
                Log.WriteIfEnabled(LogCategory.ERROR, "AxisMovePosition", errorStr);
                throw new DeviceException(((Int32)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE).ToString());
            }
            try
            {
                if (axis == Equipment.Axis.AxisRz)
                {
                    // Rz feedback is normalised first, so the shortest-path distance is measured
                    // from the rewritten position. AxisMoveRelative then runs its own checks and
                    // waits.
                    RzRangeStandardize();
                    AxisMoveRelative(Axis.AxisRz, RzRouterStandardize(position));
                }
                else
                {
                    Int32 timeout = 5000;
                    // Blocking absolute move, waited on for up to 10000 ms. Unlike the relative
                    // path, no EndSequence follows.
                    mChannel.ToPoint(MotionFlags.ACSC_NONE, mAX[IMtoFD(axis)], position);
                    mChannel.WaitMotionEnd(mAX[IMtoFD(axis)], timeout * 2);
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "AxisMovePosition ---<<<");
                }

            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisMovePosition ---<<<");
        }

        /// <summary>
        ///  單軸相對移動方法
        /// </summary>
        /// <param name="axis">X、Y、Rz、Z軸向</param>
        /// <param name="distance">移動距離</param>
        public void AxisMoveRelative(Axis axis, double distance)
        {
            Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "AxisMoveRelative --->>> (Axis:{0} distance:{1})", axis.ToString(), distance);
            // In relative mode, the no-op test looks only at the size of the distance; the current
            // position is not read.
            if (!JudgeMoveOrNotByDifferenceValue(axis, distance, true))
            {
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "AxisMoveRelative ---<<<");
                return;
            }
            if (!StatusJudge(axis))
            {
                String errorStr = "Message:The status of Axis " + axis.ToString() + " is false .\n";
                Log.WriteIfEnabled(LogCategory.ERROR, String.Format("Move2Point-Axis{0}", axis), errorStr);
                throw new DeviceException(((Int32)ErrorCode.PARAMETER_INVALID).ToString());
            }

            Double pos;
            Double destPos;
            pos = 0;
            destPos = 0;
            // The destination is computed from the reference (commanded) position, not the
            // feedback. Example: reference 10 and distance 5 give 15, which must lie within
            // mAxisRange for that axis.
            pos = mChannel.GetRPosition(mAX[IMtoFD(axis)]);
            destPos = pos + distance;

            if (axis == Equipment.Axis.AxisRz)
            {
                // For Rz, the destination is brought back into range by MathLib.StdRz0ToN360
                // before the check, so a move across the wrap point is judged on the wrapped
                // value.
                MathLib.StdRz0ToN360(ref destPos);
            }
            if (destPos > mAxisRange[(Int32)axis].Max || destPos < mAxisRange[(Int32)axis].Min)
            {
                Int32 Code = 0x12001;
                String errorStr = "Message:The distance value is out of range.\n";
                errorStr += "Message:The range of Axis " + axis.ToString() + " is " + mAxisRange[(Int32)axis].Min.ToString() + " to " + mAxisRange[(Int32)axis].Max.ToString() + ".\n";
                errorStr += "Message:The distance user specify is " + distance.ToString() + ".\n";
                errorStr += "Message:The position will move to is " + destPos.ToString() + ".\n";
                errorStr += "Message:Please check your distance entered whether it is wrong. ";
                errorStr += string.Format("ErrorCode:{0:x}", Code);
                Log.WriteIfEnabled(LogCategory.ERROR, "AxisMoveRelative", errorStr);
                throw new DeviceException(((Int32)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE).ToString());
            }

            try
            {
                Int32 timeout = 5000;
                // The controller move uses the original distance, not destPos; the normalised
                // value is used only for the range check.
                mChannel.ToPoint(ACS.SPiiPlusNET.MotionFlags.ACSC_AMF_RELATIVE, mAX[IMtoFD(axis)], distance);
                mChannel.WaitMotionEnd(mAX[IMtoFD(axis)], timeout * 2);
                mChannel.EndSequence(mAX[IMtoFD(axis)]);
                // Called for every axis. It waits for Rz motion to end and rewrites the Rz
                // feedback if it has left its range.
                RzRangeStandardize();
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisMoveRelative ---<<<");
        }

        /// <summary>
        /// 單軸回原點方法
        /// </summary>
        /// <param name="axis"></param>
        public void AxisHome(Equipment.Axis axis)
        {

        }

        /// <summary>
        /// 單軸使能
        /// </summary>
        /// <param name="axis">X、Y、Rz、Z軸向</param>
        public void AxisEnable(Equipment.Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisEnable --->>> (Axis:{0})", axis.ToString());
            try
            {
                Int32 timeout = 5000;
                // Enables the drive, then waits up to 5000 ms for the enabled state (1). A timeout
                // is rethrown as Exception.
                mChannel.Enable(mAX[IMtoFD(axis)]);
                mChannel.WaitMotorEnabled(mAX[IMtoFD(axis)], 1, timeout);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisEnable ---<<<");
        }

        /// <summary>
        /// 單軸去使能
        /// </summary>
        /// <param name="axis">X、Y、Rz、Z軸向</param>
        public void AxisDisable(Equipment.Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisEnable --->>> (Axis:{0})", axis.ToString());
            try
            {
                Int32 timeout = 5000;
                mChannel.Disable(mAX[IMtoFD(axis)]);
                // Waits up to 5000 ms for the motor to read disabled (0). Only ACS errors are
                // caught here.
                mChannel.WaitMotorEnabled(mAX[IMtoFD(axis)], 0, timeout);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisEnable --->>>");
        }


        /// <summary>
        /// 設定單軸速度
        /// </summary>
        /// <param name="axis">軸向</param>
        /// <param name="velocity">速度(mm/sec)</param>
        public void AxisSetVelocity(Equipment.Axis axis, double velocity)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisSetVelocity --->>> (Axis:{0} Velocity:{1})", axis.ToString(), velocity);
            try
            {
                mChannel.SetVelocity(mAX[IMtoFD(axis)], velocity);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisSetVelocity ---<<< ");
        }

        /// <summary>
        /// 取得單軸速度
        /// </summary>
        /// <param name="axis">軸向</param>
        public double AxisGetVelocity(Equipment.Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisGetVelocity --->>> (Axis:{0})", axis.ToString());
            Double velocity = 0;
            try
            {
                velocity = mChannel.GetVelocity(mAX[IMtoFD(axis)]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisGetVelocity ---<<< (Velocity:{0})", velocity);
            return velocity;
        }

        /// <summary>
        /// 取得單軸指令位置
        /// </summary>
        /// <param name="axis">軸向</param>
        public double AxisReferencePosition(Equipment.Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "AxisReferencePosition >> (Axis:{0})", axis.ToString());
            Double position = 0;
            try
            {
                // The reference position is the commanded value. It can differ from the feedback
                // that AxisFeedBackPosition reads while the axis is moving or settling.
                position = mChannel.GetRPosition(mAX[IMtoFD(axis)]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "AxisReferencePosition << (Position:{0})", position);
            return position;
        }

        /// <summary>
        /// 取得單軸真實位置
        /// </summary>
        /// <param name="axis">軸向</param>
        public double AxisFeedBackPosition(Equipment.Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisFeedBackPosition --->>> (Axis:{0})", axis.ToString());
            Double position = 0;
            try
            {
                // For Rz, this read first waits up to 10000 ms for any Rz motion to end and may
                // rewrite the feedback into range. The read can therefore block and changes
                // controller state.
                if (axis == Equipment.Axis.AxisRz) RzRangeStandardize();
                position = mChannel.GetFPosition(mAX[IMtoFD(axis)]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "AxisFeedBackPosition ---<<< (Position:{0})", position);
            return position;
        }

        #region variable
        /// <summary>
        /// 讀取變數
        /// </summary>
        /// <param name="variableType"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <param name="bufferID"></param>
        /// <returns></returns>
        public Object ReadVariable(WSVariableType variableType, Int32 startIndex, Int32 endIndex, Int32 bufferID)
        {
            Object returnValue = null;
            // Buffer numbers that ProgramBuffer does not define fall back to ACSC_NONE.
            ACS.SPiiPlusNET.ProgramBuffer progBufferEnum = IntConvertToProgramBufferEnum(bufferID);

            // The output-bit cases return 0 or 1 from a bit of the D0Vac output word and ignore
            // the indices and the buffer. The other cases return whatever the controller hands
            // back for the named variable. An unhandled type returns null.
            switch (variableType)
            {
                case WSVariableType.Vacuum:
                    // The chuck vacuum is read as bit 6 of that output word.
                    returnValue = ReadDigitalOutput((Byte)OutputDigitalBoard.D0Vac, 6);
                    break;

                case WSVariableType.Gripper:
                    returnValue = ReadDigitalOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.Gripper);
                    break;

                case WSVariableType.RzOffset:
                    returnValue = mChannel.ReadVariable("RZ_PCCD_OFFSET", progBufferEnum, startIndex, endIndex);
                    break;

                case WSVariableType.TargradForNotch:
                    returnValue = mChannel.ReadVariable("TARGRAD", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.StressMeasureOff:
                    returnValue = ReadDigitalOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.StressMeasureOffValve);
                    break;
                case WSVariableType.StressMeasureOn:
                    returnValue = ReadDigitalOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.StressMeasureOnValve);
                    break;
                case WSVariableType.Bernoulli:
                    returnValue = mChannel.ReadVariable("Swap_Standby", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.Swapping:
                    returnValue = mChannel.ReadVariable("Swapping", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.SwappingError:
                    returnValue = mChannel.ReadVariable("Swapping_Error", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.RzPosition:
                    returnValue = mChannel.ReadVariable("Rz_M", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.RzIndex:
                    returnValue = mChannel.ReadVariable("Rz_Index_M", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.RzPositionBufferStart:
                    returnValue = mChannel.ReadVariable("Rz_Start_Pos_S", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.OriAbort:
                    returnValue = mChannel.ReadVariable("Ori_Abort", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.FocusOnTheFlySw:
                    returnValue = mChannel.ReadVariable("Auto_Focus_SW", progBufferEnum, startIndex, endIndex);
                    break;

            }
            Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, String.Format("ReadVariable result = {0}", returnValue));
            return returnValue;
        }

        /// <summary>
        /// 寫出變數 
        /// </summary>
        /// <param name="variableType"></param>
        /// <param name="variableValue"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <param name="bufferID"></param>
        public void WriteVariable(WSVariableType variableType, object variableValue, Int32 startIndex, Int32 endIndex, Int32 bufferID)
        {
            ACS.SPiiPlusNET.ProgramBuffer progBufferEnum = IntConvertToProgramBufferEnum(bufferID);
            // Output cases need variableValue to be a boxed Boolean, or the cast throws. RzOffset
            // and TargradForNotch honour the given indices, while the swap, Rz position, abort and
            // focus cases always write element 0. RzIndex and RzPositionBufferStart have no write
            // case, so writing them does nothing.
            switch (variableType)
            {
                case WSVariableType.Vacuum:
                    WriteOutput((Byte)OutputDigitalBoard.D0Vac, 6, (Boolean)variableValue);
                    break;
                case WSVariableType.Gripper:
                    WriteOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.Gripper, (Boolean)variableValue);
                    break;

                case WSVariableType.RzOffset:
                    mChannel.WriteVariable(variableValue, "RZ_PCCD_OFFSET", progBufferEnum, startIndex, endIndex);
                    break;

                case WSVariableType.TargradForNotch:
                    mChannel.WriteVariable(variableValue, "TARGRAD", progBufferEnum, startIndex, endIndex);
                    break;
                case WSVariableType.StressMeasureOff:
                    WriteOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.StressMeasureOffValve, (Boolean)variableValue);
                    break;
                case WSVariableType.StressMeasureOn:
                    WriteOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.StressMeasureOnValve, (Boolean)variableValue);
                    break;
                case WSVariableType.Bernoulli:
                    mChannel.WriteVariable(variableValue, "Swap_Standby", progBufferEnum, 0, 0);
                    break;
                case WSVariableType.Swapping:
                    mChannel.WriteVariable(variableValue, "Swapping", progBufferEnum, 0, 0);
                    break;
                case WSVariableType.SwappingError:
                    mChannel.WriteVariable(variableValue, "Swapping_Error", progBufferEnum, 0, 0);
                    break;
                case WSVariableType.RzPosition:
                    mChannel.WriteVariable(variableValue, "Rz_M", progBufferEnum, 0, 0);
                    break;
                case WSVariableType.OriAbort:
                    mChannel.WriteVariable(variableValue, "Ori_Abort", progBufferEnum, 0, 0);
                    break;
                case WSVariableType.FocusOnTheFlySw:
                    mChannel.WriteVariable(variableValue, "Auto_Focus_SW", progBufferEnum, 0, 0);
                    break;
            }
        }
        #endregion

        #region Input and otput signal(Analogue & Digital signal)
        /// <summary>
        /// 讀取感壓感測器Analog模擬訊號值
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Double ReadInput(Byte id)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadInput --->>>(Byte id:{0})", id.ToString());
            Double value = 0;
            try
            {
                // Reads one element of the controller's ANALOG_INPUT array. The value must come
                // back as a boxed Int32 or the cast throws; it is then widened to Double.
                Int32 index = id;
                Object obValue = mChannel.ReadVariable("ANALOG_INPUT", ProgramBuffer.ACSC_NONE, index, index);
                value = (Int32)obValue;
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadInput --->>>(Value:{0})", value);
            return value;
        }

        /// <summary>
        /// This overload always throws NotSupportedException.
        /// </summary>
        public void ReadInput(InReg id)
        {
            throw new NotSupportedException();
        }

        public Double ReadVacuumSensor(Int32 id)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadVacuumSensor --->>>(Byte id:{0})", id.ToString());
            Double value = 0;
            try
            {
                Int32 index = id;
                // Same as ReadInput but reads A_IN. Channel 0 is the chuck vacuum used by
                // GetChuckVacuumValue and GetSafeStatus.
                Object obValue = mChannel.ReadVariable("A_IN", ProgramBuffer.ACSC_NONE, index, index);
                value = (Int32)obValue;
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadVacuumSensor --->>>(Value:{0})", value);
            return value;
        }


        /// <summary>
        /// 讀取感測器輸入值
        /// </summary>
        /// <param name="id">BoardID</param>
        /// <returns>10進位回傳</returns>
        public Int32 ReadDigitalInput(Byte id)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadDigitalInput >>(BoardId id:{0})", id);
            Int32 value = 0;
            try
            {
                // Returns the whole DIGITAL_INPUT word for the board index; callers mask the bits
                // they need.
                Object obValue = mChannel.ReadVariable("DIGITAL_INPUT", ProgramBuffer.ACSC_NONE, id, id);
                value = (Int32)obValue;
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "ReadDigitalInput >>(value:{0})", value);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadDigitalInput >>(Value:{0})", value);
            return value;
        }

        /// <summary>
        /// 讀取感測器輸入值
        /// </summary>
        /// <param name="id">BoardID</param>
        /// <param name="bitID">bitID</param>
        /// <returns>該Bit為1時回傳1，否則0</returns>
        public Int32 ReadDigitalInput(Byte id, Byte bitID)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadDigitalInput >>(BoardId id:{0}, BitID : {1})", id, bitID);
            Int32 value = 0;
            try
            {
                BitArray buf = new BitArray(32);
                Object obValue = mChannel.ReadVariable("DIGITAL_INPUT", ProgramBuffer.ACSC_NONE, id, id);
                int[] ownValue = { (Int32)obValue };
                // A BitArray built from an int puts the least significant bit at index 0. Example:
                // word 36 (binary 100100) gives 1 for bitID 2 and 0 for bitID 3. A bitID above 31
                // throws ArgumentOutOfRangeException, which is not caught here.
                buf = new BitArray(ownValue);

                Boolean valueB = buf.Get(bitID);

                if (valueB)
                    value = 1;
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "ReadDigitalInput >>(value:{0})", valueB);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadDigitalInput >>(Value:{0})", value);
            return value;
        }

        public Int32 ReadDigitalOutput(Byte id, Byte bitID)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadDigitalOutput >>(BoardId id:{0}, BitID : {1})", id, bitID);
            Int32 value = 0;
            try
            {
                BitArray buf = new BitArray(32);

                // Same bit extraction as ReadDigitalInput, applied to DIGITAL_OUTPUT at index id.
                Object obValue = mChannel.ReadVariable("DIGITAL_OUTPUT", ProgramBuffer.ACSC_NONE, id, id);
                int[] ownValue = { (Int32)obValue };
                buf = new BitArray(ownValue);

                Boolean valueB = buf.Get(bitID);
                if (valueB)
                    value = 1;
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "ReadDigitalOutput >>(value:{0})", valueB);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "ReadDigitalOutput >>(Value:{0})", value);
            return value;
        }

        /// <summary>
        /// 將Bool與該OPReg對應至設備的實體接點作傳送
        /// </summary>
        /// <param name="id">對應實體接點的板號</param>
        /// <param name="BitId">對應實體接點的Bit位置</param>
        /// <param name="value">傳送值</param>
        public void WriteOutput(Byte id, Byte BitId, Boolean value)
        {
            Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "WriteOutput --->>> (OutReg id:{0} Bit-id:{1})", id.ToString(), BitId.ToString());
            try
            {
                BitArray buf = new BitArray(32);

                // Read-modify-write on DIGITAL_OUTPUT: the word is read, one bit is changed and
                // the whole word is written back, so the other bits keep their values. Example:
                // 0x0005 with bit 1 set becomes 0x0007; 0x0005 with bit 0 cleared becomes 0x0004.
                Object temp = mChannel.ReadVariable("DIGITAL_OUTPUT", ProgramBuffer.ACSC_NONE, -1, -1);
                int[] ownValue = { (Int32)temp };
                buf = new BitArray(ownValue);

                buf.Set(BitId, value);
                int[] bufint = new int[1];
                // CopyTo packs the 32 bits back into one int in the same order, bit 0 lowest.
                buf.CopyTo(bufint, 0);

                Log.WriteIfEnabled(LogCategory.INFORMATION, "WaferStage", "Write Scalar:{0:x4}", bufint[0]);

                mChannel.WriteVariable(bufint[0], "DIGITAL_OUTPUT");

            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "WriteOutput ---<<<");
        }

        #endregion

        #endregion

        #region 校正用方法
        /// <summary>
        /// Orientation方法
        /// </summary>
        /// <returns>穩定度的值</returns>
        public Double OrientationAndStress(string label)
        {
            WaferStageStatus status = new WaferStageStatus();
            mTotalOrientationUseTime = new System.Diagnostics.Stopwatch();
            mTotalOrientationUseTime.Start();
            Double stress = 0;
            try
            {
                // Only the Orientation label checks for a wafer first. The vacuum must already
                // reach the open threshold (the latched open value plus margin, or
                // mVacuumOpenValueLimit). Unlike JudgeWaferExistOnStage, the valve is not opened
                // here.
                if (label.Trim().Equals("Orientation"))
                {
                    Double actualVacuum = GetChuckVacuumValue();
                    Double curVacuumValue = mVacuumOpenValueLimit;
                    if (Math.Abs(mVacuumOpenValue) > 0.0001)
                    {
                        curVacuumValue = mVacuumOpenValue * (1 + mVacuumOpenWithWaferIncreasePercent);
                    }
                    if (actualVacuum < curVacuumValue)
                    {
                        string message = "Can not execute with no wafer on the stage./n";
                        message += "Please Set a wafer on stage and open vacuum.";
                        message += string.Format("Vacuum now is {0}, must over than {1}.", actualVacuum, curVacuumValue);
                        Log.WriteIfEnabled(LogCategory.MESSAGE, mSource, message);
                        throw new System.Exception(message);
                    }
                }

                // A still-running buffer 2 is stopped, so the label starts a fresh run.
                if ((mChannel.GetProgramState((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo) & ProgramStates.ACSC_PST_RUN) != 0)
                {
                    mChannel.StopBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo);
                }

                mChannel.RunBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo, label);
                // Any label other than Stress, including Orientation, gets the 6000 ms wait.
                Int32 timout = 6000; // default 6s
                if (label.Trim().Equals("Stress"))
                {
                    timout = 3100000;   //Stress 使用6s會不夠用需增加timer
                }
                mChannel.WaitProgramEnd((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo, timout);

                //更新Stage位置訊息
                foreach (Axis ax in Enum.GetValues(typeof(Axis)))
                {
                    if (ax == Axis.ALL)
                        continue;
                    status.AxisSt[(Int32)ax].Enable = Convert.ToBoolean(mChannel.GetMotorState(mAX[IMtoFD(ax)]) & MotorStates.ACSC_MST_ENABLE);
                    status.AxisSt[(Int32)ax].SetPosition = mChannel.GetRPosition(mAX[IMtoFD(ax)]);
                    status.AxisSt[(Int32)ax].ActualPosition = mChannel.GetFPosition(mAX[IMtoFD(ax)]);
                    status.AxisSt[(Int32)ax].Velocity = mChannel.GetVelocity(mAX[IMtoFD(ax)]);

                }
                // The result is the normalised Rz feedback position after the program ends.
                // AxisFeedBackPosition normalises again, which finds nothing left to change.
                RzRangeStandardize();
                stress = AxisFeedBackPosition(Axis.AxisRz);
            }
            catch (ACSException e)
            {
                // On failure, buffer 2 is stopped and KillAll is issued for all motion before the
                // error is logged and rethrown.
                mChannel.StopBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo);
                mChannel.KillAll();
                Log.WriteIfEnabled(LogCategory.ERROR, mSource, "Catch ACSException");
                ErorMsg(e);
            }
            catch (Exception e)
            {
                mChannel.StopBuffer((ProgramBuffer)mACSPLCenteringAndOrientationBufferNo);
                mChannel.KillAll();
                Log.WriteIfEnabled(LogCategory.ERROR, mSource, "Catch Exception");
                ErorMsg(e);
            }

            mTotalOrientationUseTime.Stop();
            Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "{0}ms -- Orientation-Total Execute Time", ((Decimal)mTotalOrientationUseTime.Elapsed.TotalMilliseconds).ToString());

            return stress;
        }

        /// <summary>
        /// Edge Acq方法
        /// </summary>
        public void EdgeAcq()
        {
            // Runs buffer 5 with no label and waits up to 10000 ms for it to end. There is no try
            // block, so channel errors reach the caller as ACSException rather than being wrapped.
            int ACSPLEdgAcqBufferNo = 5;
            if ((mChannel.GetProgramState((ProgramBuffer)ACSPLEdgAcqBufferNo) & ProgramStates.ACSC_PST_RUN) != 0)
            {
                mChannel.StopBuffer((ProgramBuffer)ACSPLEdgAcqBufferNo);
            }

            mChannel.RunBuffer((ProgramBuffer)ACSPLEdgAcqBufferNo, null);
            mChannel.WaitProgramEnd((ProgramBuffer)ACSPLEdgAcqBufferNo, 10000);
        }

        /// <summary>
        /// Rz Jog
        /// </summary>
        public void JogRz(Axis axis, Double velocity)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Jog --->>> (Axis:{0})", axis.ToString());
            try
            {
                // A velocity-flagged jog starts continuous motion at the given velocity and
                // returns at once. The axis keeps running until it is stopped, for example by
                // StopAxisMove.
                mChannel.Jog(ACS.SPiiPlusNET.MotionFlags.ACSC_AMF_VELOCITY, mAX[IMtoFD(axis)], velocity);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Jog ---<<< (Velocity:{0})", velocity);
        }

        /// <summary>
        /// Z Jog
        /// </summary>
        public void JogZ(Axis axis, Double velocity, Double Destination)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Jog --->>> (Axis:{0})", axis.ToString());
            Int32 timeout = 5000;
            try
            {
                // Moves to Destination at the given velocity with an end velocity of 0, then waits
                // only 5000 ms for the motion to end.
                mChannel.ExtToPoint(MotionFlags.ACSC_AMF_VELOCITY | MotionFlags.ACSC_AMF_ENDVELOCITY,
                    mAX[IMtoFD(axis)], Destination, velocity, 0);
                mChannel.WaitMotionEnd(mAX[IMtoFD(axis)], timeout);
                
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Jog ---<<< (Velocity:{0})", velocity);
        }

        /// <summary>
        /// stop rz
        /// </summary>
        /// <param name="ax"></param>
        public void StopAxisMove(Equipment.Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "StopJog --->>> (Axis:{0})", ax.ToString());
            try
            {
                // Halt decelerates the axis to a stop; EndSequence then closes its motion
                // sequence, as after the waited moves elsewhere.
                mChannel.Halt(mAX[IMtoFD(ax)]);
                mChannel.EndSequence(mAX[IMtoFD(ax)]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "StopJog ---<<< ");
        }


        /// <summary>
        /// 設定移動參數
        /// </summary>
        /// <param name="mode"></param>
        public void SetMoveMode(MoveMode mode)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "SetMoveParams >> (mode:{0})", mode);
            // Four lists, one per Equipment.Axis value. Each collects the control parameters and
            // then the move parameters of that axis for the given mode, both appended to the same
            // list.
            List<Parameter>[] vEncNameSList = new List<Parameter>[4];
            for (Int32 i = 0; i < 4; i++)
            {
                vEncNameSList[i] = new List<Parameter>();
            }

            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Load controls parameters.");
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_X", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisX)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Y", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisY)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Rz", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisRz)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{0}_Mode.ws_enc_Z", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisZ)]);

            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "Load move parameters.");

            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.X", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisX)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Y", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisY)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Rz", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisRz)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{0}_Mode.Z", mode.ToString())).GetParameters("", vEncNameSList[(Int32)(Axis.AxisZ)]);

            // The names come from the Y list, and index i is used for every axis. All four config
            // lists must therefore hold the same parameters in the same order.
            for (int i = 0; i < vEncNameSList[0].Count(); i++)
            {
                String parameterName = vEncNameSList[0][i].Name;
                // Read-modify-write of the controller array named after the parameter. Entries for
                // controller axes outside the four stay as read; only the indices IMtoFD gives for
                // X, Y, Rz and Z are replaced.
                Double[] dParam = (Double[])mChannel.ReadVariable(parameterName);

                Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, String.Format("ReadParam--Name:{0}, [X:{1},Y:{2},Rz:{3},Z{4}]", parameterName, dParam[IMtoFD(Axis.AxisX)], dParam[IMtoFD(Axis.AxisY)], dParam[IMtoFD(Axis.AxisRz)], dParam[IMtoFD(Axis.AxisZ)]));
                foreach (Axis ax in Enum.GetValues(typeof(Axis)))
                {
                    if (ax == Axis.ALL)
                        continue;
                    Int32 axInt = IMtoFD(ax);

                    // In the two Stress modes, the VEL entries for Rz and X come from mRzVEL and
                    // mXVEL instead of configuration. CalcStartPositionOffSet or GetMoveParams
                    // must have set them before this runs.
                    if (((mode == MoveMode.StressDataRelease || mode == MoveMode.Stress) && ax == Axis.AxisRz && parameterName.Equals("VEL")))
                    {
                        dParam[axInt] = mRzVEL;
                    }
                    else if (((mode == MoveMode.StressDataRelease || mode == MoveMode.Stress) && ax == Axis.AxisX && parameterName.Equals("VEL")))
                    {
                        dParam[axInt] = mXVEL;
                    }
                    else
                    {
                        dParam[axInt] = Double.Parse(vEncNameSList[(Int32)ax][i].Value);
                    }
                }
                Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, String.Format("SetParam--Name:{0}, [X:{1},Y:{2},Rz:{3},Z{4}]", parameterName, dParam[IMtoFD(Axis.AxisX)], dParam[IMtoFD(Axis.AxisY)], dParam[IMtoFD(Axis.AxisRz)], dParam[IMtoFD(Axis.AxisZ)]));
                // The whole array is written back in one call, so all axes change together for
                // this parameter name.
                mChannel.WriteVariable(dParam, parameterName, ProgramBuffer.ACSC_NONE, -1, -1);

            }

            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "SetMoveParams ---<<<");
        }


        public void EnableFocusOnTheFly()
        {
            // Sets Auto_Focus_SW to 1 through WriteVariable; DisableFocusOnTheFly writes 0 the
            // same way.
            WriteVariable(WSVariableType.FocusOnTheFlySw, 1, 0, 0, -1);
        }

        public void DisableFocusOnTheFly()
        {
            WriteVariable(WSVariableType.FocusOnTheFlySw, 0, 0, 0, -1);
        }

        public void StressMeasure(List<MotionParam> Params, Double startPos, Double interval, Double lastPoint, ref Int32 rzIndex, ref List<Double> rzArray, ref List<Double> fsArray)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "StressMeasure --->>>");
            try
            {
                // Order matters. The trigger window and Rz speed are written first, then the
                // StressDataRelease parameters are loaded, then buffer 2 runs the Stress label,
                // and only afterwards are the result arrays read.
                SetStressParams(startPos, interval, lastPoint, mRzVEL);

                SetMoveMode(MoveMode.StressDataRelease);

                this.OrientationAndStress("Stress");

                try
                {
                    var value = mChannel.ReadVariable("Rz_Start_Pos_S");
                    var value1 = mChannel.ReadVariable("Rz_Index_M");
                    // Rz_Index_M is returned through rzIndex and must come back as a boxed Int32;
                    // the log reports it as the result count.
                    rzIndex = (Int32)value1;

                    Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, string.Format("Stress FSResult Count = {0}", value1));
                    // Rz_M and Z_M are copied whole into new lists that replace the caller's, so
                    // their length is the controller array length and not the count in rzIndex.
                    Double[] dRzM = (Double[])mChannel.ReadVariable("Rz_M");
                    rzArray = new List<Double>(dRzM);
                    Double[] dFs = (Double[])mChannel.ReadVariable("Z_M");
                    fsArray = new List<Double>(dFs);
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, string.Format("RzArray.Length={0},vFsArray.Length={1}", dRzM.Length, dFs.Length));
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, string.Format("rzArray.Count={0},fsArray.Count={1}", rzArray.Count, fsArray.Count));

                }
                catch (Exception e)
                {
                    // ErorMsg rethrows, so a read failure still leaves through the outer catch,
                    // which restores Transport mode.
                    ErorMsg(e);
                }

                // Transport parameters are restored on success here, and on failure in each catch
                // block.
                SetMoveMode(MoveMode.Transport);
            }
            catch (ACSException e)
            {
                SetMoveMode(MoveMode.Transport);
                ErorMsg(e);
            }
            catch (Exception e)
            {
                SetMoveMode(MoveMode.Transport);
                ErorMsg(e);
            }

            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, mSource, "StressMeasure ---<<<");

        }

        public void CalcStartPositionOffSet(Double rVel, Double rzVel, ref Double r, ref Double rz)
        {
            // Loads the StressHighProductivity X and Rz values into the fields, then overwrites
            // the two velocities with the arguments.
            GetMoveParams();

            Log.WriteIfEnabled(LogCategory.INFORMATION, "Debug-PositionOffSet", String.Format("StressMeasure--RVel= {0}, RzVel = {1} ---<<<", rVel, rzVel));
            mRzVEL = rzVel;
            mXVEL = rVel;

            // Only the first exceeded limit is logged. When any check fails, r and rz are left as
            // they were passed in.
            if (mXVEL > 6)
            {
                Log.WriteIfEnabled(LogCategory.ERROR, "XVEL", " XVEL OverThan 6---<<<");
            }
            else if (mRzVEL > 240)
            {
                Log.WriteIfEnabled(LogCategory.ERROR, "RzVEL", " RzVEL OverThan 240---<<<");
            }
            else if (mXACC > 400)
            {
                Log.WriteIfEnabled(LogCategory.ERROR, "XACC", " XACC OverThan400---<<<");
            }
            else if (mRzACC > 60)
            {
                Log.WriteIfEnabled(LogCategory.ERROR, "RzACC", " RzACC OverThan 60---<<<");
            }
            else
            {
                Double a = mXVEL / mXACC + mXACC / mXJERK;
                Double b = (mRzVEL / mRzACC) + (mRzACC) / mRzJERK;

                // r = XVEL^1.5 / sqrt(XJERK). With XVEL 4 and XJERK 16 this is 8 / 4 = 2.
                r = Math.Pow(mXJERK, -(0.5)) * Math.Pow(mXVEL, (1.5));
                // rz = 0.5 * RzACC * sqrt(2 * XVEL / XJERK). With RzACC 40, XVEL 4 and XJERK 16
                // this is 20 * sqrt(0.5), about 14.14. A zero XJERK makes both results infinite
                // rather than throwing.
                rz = 0.5 * mRzACC * Math.Pow((2 * mXVEL / mXJERK), 0.5);

                Log.WriteIfEnabled(LogCategory.INFORMATION, "Debug-PositionOffSet", String.Format("StressMeasure--mYVEL= {0},mRZVEL = {1} ，R= {2},Rz = {3} ---<<<", mXVEL, mRzVEL, r, rz));
            }
        }

        /// <summary>
        /// 停止指定的程式緩衝區
        /// </summary>
        /// <param name="aCSPLBufferNo"></param>
        public void StopBuffer(Int32 aCSPLBufferNo)
        {

            try
            {
                // Any failure is rethrown through ErorMsg, so StopAllBuffer ends at the first
                // buffer that fails to stop.
                mChannel.StopBuffer((ProgramBuffer)aCSPLBufferNo);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }

        }

        /// <summary>
        /// 控制燈塔
        /// </summary>
        public void LightTowerClearAlarm()
        {
            // Tries every value from 0 to 31 and switches off each one that LightTowerSignal
            // defines, steady and flashing alike. TurnLightTowerState skips Panel_ChamberDoorLock.
            for (int i = 0; i <= 31; i++)
            {
                if (Enum.IsDefined(typeof(LightTowerSignal), i))
                {
                    TurnLightTowerState((LightTowerSignal)i, false);
                }
            }
        }

        #endregion 功能 Functions

        public void LightTowerChangeSignal(LightTowerSignal signal, Equipment.SignalStatus state)
        {
            // For each colour, High sets the steady bit, Low clears both the steady and the flash
            // bit, and Blink sets the flash bit without clearing the steady one. Blue and Chamber
            // have no flash bit, so Blink does nothing for them. Signals not listed are ignored.
            lock (mLock)
            {
                switch (signal)
                {
                    case LightTowerSignal.UserCommand_Red:
                        if (state == Equipment.SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Red, true);
                        }
                        else if (state == Equipment.SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Red, false);
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashRed, false);

                        }
                        else if (state == Equipment.SignalStatus.Blink)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashRed, true);
                        }
                        break;

                    case LightTowerSignal.UserCommand_Yellow:
                        if (state == Equipment.SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Yellow, true);
                        }
                        else if (state == Equipment.SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Yellow, false);
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashYellow, false);

                        }
                        else if (state == Equipment.SignalStatus.Blink)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashYellow, true);
                        }
                        break;

                    case LightTowerSignal.UserCommand_Green:
                        if (state == Equipment.SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Green, true);
                        }
                        else if (state == Equipment.SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Green, false);
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashGreen, false);

                        }
                        else if (state == Equipment.SignalStatus.Blink)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashGreen, true);
                        }
                        break;

                    case LightTowerSignal.UserCommand_Orange:
                        if (state == Equipment.SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Orange, true);
                        }
                        else if (state == Equipment.SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Orange, false);
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashOrange, false);

                        }
                        else if (state == Equipment.SignalStatus.Blink)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_FlashOrange, true);
                        }
                        break;

                    case LightTowerSignal.UserCommand_Blue:
                        if (state == Equipment.SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Blue, true);
                        }
                        else if (state == Equipment.SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Blue, false);

                        }
                        else if (state == Equipment.SignalStatus.Blink)
                        {
                        }
                        break;
                    case LightTowerSignal.UserCommand_Chamber:
                        if (state == Equipment.SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Chamber, true);
                        }
                        else if (state == Equipment.SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.UserCommand_Chamber, false);

                        }
                        else if (state == Equipment.SignalStatus.Blink)
                        {
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// 開啟或關閉送至設備的信號
        /// </summary>
        /// <param name="signal"></param>
        /// <param name="state"></param>
        private void TurnLightTowerState(LightTowerSignal signal, Boolean state)
        {

            // Panel_ChamberDoorLock is never written. Every other signal's enum value is used
            // directly as the bit number on DIGITAL_OUTPUT2.
            if (signal == LightTowerSignal.Panel_ChamberDoorLock)
            {
            }
            else
                WriteOutputLightTower((Byte)OutputDigitalBoard.D1, (Byte)signal, state);
        }

        private void WriteOutputLightTower(Byte id, Byte BitId, Boolean value)
        {
            Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "WriteOutputLightTower --->>> (OutReg id:{0} Bit-id:{1}, value:{2})", id.ToString(), BitId.ToString(), value);
            try
            {
                int[] bufint = new int[1];
                BitArray buf = new BitArray(32);
                // Same read-modify-write as WriteOutput, applied to DIGITAL_OUTPUT2 as a whole
                // variable.
                Object obValue = mChannel.ReadVariable("DIGITAL_OUTPUT2");
                int[] ownValue = { (Int32)obValue };
                buf = new BitArray(ownValue);
                buf.Set(BitId, value);
                buf.CopyTo(bufint, 0);
                mChannel.WriteVariable(bufint[0], "DIGITAL_OUTPUT2");
            }
            catch (ACSException e)
            {
                // Errors are only logged, never rethrown, so a light tower failure does not
                // interrupt the caller.
                Log.WriteIfEnabled(LogCategory.EXCEPTION, "WaferStage", "WriteOutput error ACS : " + e.Message);
            }
            catch (Exception e)
            {
                Log.WriteIfEnabled(LogCategory.EXCEPTION, "WaferStage", "WriteOutput error : " + e.Message);
            }
        }


        #region Private Method

        #region For old method


        /// <summary>
        /// 狀態判斷private function
        /// </summary>
        private Boolean StatusJudge(Equipment.Axis axis)
        {
            WaferStageStatus status = new WaferStageStatus();
            // True exactly when the motor state has ACSC_MST_ENABLE set; the temporary status
            // object only holds that flag.
            status.AxisSt[(Int32)axis].Enable = Convert.ToBoolean(mChannel.GetMotorState(mAX[IMtoFD(axis)]) & MotorStates.ACSC_MST_ENABLE);
            if (status.AxisSt[(Int32)axis].Enable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 取得MC軸向運動參數
        /// </summary>
        private void GetMoveParams()
        {
            // Reloads mMcBranch from ECS.WS, replacing whatever DownloadMC stored, and reads the
            // StressHighProductivity move parameters for all four axes.
            mMcBranch = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetBranch("ECS.WS");
            List<Parameter>[] vEncNameSList = new List<Parameter>[4];
            for (Int32 i = 0; i < 4; i++)
            {
                vEncNameSList[i] = new List<Parameter>();
            }
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.X")).GetParameters("", vEncNameSList[(Int32)(Axis.AxisX)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.Y")).GetParameters("", vEncNameSList[(Int32)(Axis.AxisY)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.Rz")).GetParameters("", vEncNameSList[(Int32)(Axis.AxisRz)]);
            mMcBranch.FindBranch(String.Format("EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_StressHighProductivity_Mode.Z")).GetParameters("", vEncNameSList[(Int32)(Axis.AxisZ)]);

            // Only the X and Rz lists are consumed. Parameter names are matched after trimming,
            // and any of VEL, ACC, DEC, JERK or KDEC that is absent keeps its previous value.
            for (Int32 i = 0; i < vEncNameSList.Count(); i++)
            {
                if (i == (Int32)(Axis.AxisX))
                    for (Int32 j = 0; j < vEncNameSList[(Int32)Axis.AxisY].Count(); j++)
                    {
                        String parameterName = vEncNameSList[i][j].Name;

                        if (parameterName.Trim().Equals("VEL"))
                            mXVEL = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("ACC"))
                            mXACC = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("DEC"))
                            mXDEC = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("JERK"))
                            mXJERK = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("KDEC"))
                            mXKDEC = Double.Parse(vEncNameSList[i][j].Value);
                    }
                if (i == (Int32)(Axis.AxisRz))
                {
                    for (Int32 j = 0; j < vEncNameSList[(Int32)Axis.AxisY].Count(); j++)
                    {
                        String parameterName = vEncNameSList[i][j].Name;

                        if (parameterName.Trim().Equals("VEL"))
                            mRzVEL = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("ACC"))
                            mRzACC = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("DEC"))
                            mRzDEC = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("JERK"))
                            mRzJERK = Double.Parse(vEncNameSList[i][j].Value);
                        if (parameterName.Trim().Equals("KDEC"))
                            mRzKDEC = Double.Parse(vEncNameSList[i][j].Value);
                    }
                }
            }
        }

        private void SetStressParams(Double startTriggerR, Double triggerStepR, Double endTriggerR, Double rzVel)
        {
            try
            {
                // Writes the controller variables the Stress program reads: the first, last and
                // step trigger positions and the Rz velocity. Only ACSException is caught, and it
                // is rethrown through ErorMsg.
                mChannel.WriteVariable(startTriggerR, "R_Start_Pos_S");
                mChannel.WriteVariable(endTriggerR, "R_End_Pos_S");
                mChannel.WriteVariable(triggerStepR, "R_Interver_S");
                mChannel.WriteVariable(rzVel, "Rz_Stress_vel");
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
        }

        #endregion

        #region For Exchange

        /// <summary>
        /// 確認Pin的實體接點狀態(用於Status 若有WaferStage Move 使用Gripper會動到 使用StageMove的確認方法)
        /// </summary>
        /// <returns>對應狀態</returns>
        private WaferStageStatus GetExchangePositionSensor()
        {
            WaferStageStatus status = new WaferStageStatus();
            // Reads the same D1Fan word that GetSafeStatus uses for fans and doors; the lowest two
            // bits are the position sensors.
            Int32 digitalInputValue = ReadDigitalInput((Byte)InputDigitalBoard.D1Fan);

            #region position: 設定scalar to analog output values
            /*
             * 0-0 sensor for checking the wafer is on carrier or not(X+Y)
             * 0-1 sensor just only interrupted when wafer on the home position
             * 1-0 sensor just only interrupted when wafer on the unload position
             * 1-1 sensor just only interrupted when wafer on the Stage and Pin Load position
             */
            #endregion
            status.WaferUnLoadPosExist = false;
            status.WaferLoadPosExist = false;

            Int32 sensorValue = 3;
            // Mask 3 keeps bits 0 and 1, so sensor is 0 to 3 and is matched against the
            // PositionStatus values.
            Int32 sensor = sensorValue & digitalInputValue;

            switch (sensor)
            {
                case (Int32)PositionStatus.OFF_OFF:
                    break;

                case (Int32)PositionStatus.OFF_ON:
                    status.WaferUnLoadPosExist = true;
                    break;

                case (Int32)PositionStatus.ON_OFF:
                    status.WaferLoadPosExist = true;
                    break;

                case (Int32)PositionStatus.ON_ON:
                    status.WaferLoadPosExist = true;
                    status.WaferUnLoadPosExist = true;
                    break;
                default:
                    Log.WriteIfEnabled(LogCategory.EXCEPTION, mSource, "Pin status error.");
                    break;
            }
            return status;
        }

        /// <summary>
        /// 檢查Wafer Exist 狀態，
        /// 當判斷Vacuum value 小於參數設定值，Vacuum 開啟並判斷是否有吸力達到參數設定值，若沒有則關閉Vacuum
        /// </summary>
        /// <returns> 有Wafer=True 沒有=False </returns>
        private Boolean JudgeWaferExistOnStage()
        {
            Boolean status = false;
            // The threshold is the latched open value plus mVacuumOpenWithWaferIncreasePercent, or
            // mVacuumOpenValueLimit until a value is latched. Example with defaults and nothing
            // latched: a reading of 1300 is above 1200 and returns true at once, without touching
            // the valve.
            Double actualVacuum = GetChuckVacuumValue();

            Double curVacuumValue = mVacuumOpenValueLimit;
            if (Math.Abs(mVacuumOpenValue) > 0.0001)
                curVacuumValue = mVacuumOpenValue * (1 + mVacuumOpenWithWaferIncreasePercent);
            //判斷當前Vacuum是否已經開啟，未開啟再判斷Vacuum是開啟或是關閉，如果開啟為有wafer，若關閉則再開啟後沒吸力，則關閉
            if (actualVacuum < curVacuumValue)
            {
                // Below the threshold, the valve is opened and the reading is polled. The valve is
                // closed again only when no wafer is found, so a positive answer leaves the vacuum
                // on.
                TurnVacuumOpen();
                status = JudgeVacuumOnState(curVacuumValue);
                if (!status)
                    TurnVacuumClose();
            }
            else
            {
                status = true;
            }

            return status;
        }

        private Boolean JudgeWaferUnloadSuccessIM()
        {
            Boolean status = false;
            // Counts as released when the reading drops below mVacuumCloseValueLimit (default 500)
            // within the unload polling attempts.
            status = JudgeVacuumOnState(mVacuumCloseValueLimit, false);
            return status;
        }

        private Boolean JudgeWaferUnloadSuccessSS()
        {
            Boolean status = false;
            Double curVacuumValue = mVacuumOpenValueLimit;
            if (Math.Abs(mVacuumOpenValue) > 0.0001)
                curVacuumValue = mVacuumOpenValue * (1 + mVacuumOpenWithWaferIncreasePercent);
            // Same polling as the IM variant, but the release limit is the open threshold computed
            // the same way JudgeWaferExistOnStage computes it.
            status = JudgeVacuumOnState(curVacuumValue, false);
            return status;
        }
        /// <summary>
        /// 初始化時，會由於開機開啟Vacuum時沒有wafer在平台上而讀到一個稍低的值，
        /// 會造成開啟時會先行吸一個wafer上去，開啟Judge量測真空值大於這個值，故使用以判斷沒有wafer時所量測的真空值為開啟值 
        /// </summary>
        private void GetInitOpenValue()
        {
            Double actualVacuum = GetChuckVacuumValue();
            // Latches only once: after a non-zero value is stored, later calls do nothing. The
            // reading must lie strictly between the close and open limits. With the defaults 500
            // and 1200, a reading of 800 is stored and a reading of 1200 is not.
            if (Math.Abs(mVacuumOpenValue) < 0.0001)
            {
                //使用於量測值有在門檻值之間
                if (this.mVacuumCloseValueLimit < actualVacuum && actualVacuum < mVacuumOpenValueLimit)
                    this.mVacuumOpenValue = actualVacuum;
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, string.Format("Refresh Vacuum-Open-Value {0}", this.mVacuumOpenValue));
            }
        }

        /// <summary>
        /// 以檢查式或直接讀取判斷吸力狀態，並回傳真或假
        /// </summary>
        /// <returns></returns>
        private Boolean JudgeVacuumOnState(Double vacuumValueLimit, Boolean greaterThanSpecifiedValue = true)
        {
            Boolean ret = false;

            // The timing settings are read from configuration on every call, so changes take
            // effect on the next check.
            Int32 sleepTime = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<int>("ECS.WS.SWAP_wafer.VacuumJudgeSleepTime", 70);
            Int32 judgeTimesLoad = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<int>("ECS.WS.SWAP_wafer.VacuumJudgeTimesLoad", 20);
            Int32 judgeTimesUnload = ServiceLocator<IConfigurationClientService, ConfigurationClientService>.Service.GetParameterValue<int>("ECS.WS.SWAP_wafer.VacuumJudgeTimesUnload", 5);

            Int32 judgeTimes = 20;
            if (greaterThanSpecifiedValue)
                judgeTimes = judgeTimesLoad;
            else
                judgeTimes = judgeTimesUnload;

            // Waits once before the first read, then reads up to judgeTimes times with sleepTime
            // between reads. With defaults, a failing load check takes about 70 + 20 * 70 = 1470
            // ms and a failing unload check about 70 + 5 * 70 = 420 ms.
            System.Threading.Thread.Sleep(sleepTime);
            for (int i = 0; i < judgeTimes; i++)
            {
                Double actualVacuum = GetChuckVacuumValue();
                if (greaterThanSpecifiedValue)
                {
                    // In load mode, each attempt also gives GetInitOpenValue a chance to latch the
                    // open value. That affects later thresholds, not the limit this loop compares
                    // against.
                    GetInitOpenValue();
                }
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "VacuumValue now is [{0}], Vacuum value limit is [{1}], need greater than limit :[{2}]", actualVacuum, vacuumValueLimit, greaterThanSpecifiedValue);
                if (greaterThanSpecifiedValue)
                {
                    // Comparisons are strict: a reading equal to the limit counts as not reached
                    // in either direction.
                    if (actualVacuum > vacuumValueLimit)
                    {
                        ret = true;
                        break;
                    }
                }
                else
                {
                    if (actualVacuum < vacuumValueLimit)
                    {
                        ret = true;
                        break;
                    }
                }
                System.Threading.Thread.Sleep(sleepTime);
            }

            return ret;
        }

        #region position and gripper

        /// <summary>
        /// WaferStage MoveZ to the WaferExist and wafer present position, 
        /// if status of gripperClose  is true, read waferPresentPos, then Z rise to waferExist pos,  read the present position , then Z down, returnBack present pos
        /// if status of gripperClose is false,  read waferPresentPos of z,then move Z to waferExist position,  then read the sensor to check if the wafer exist, then z down to the original position
        /// </summary>
        /// <param name="canPerformMove">when Z up, should  not Z back to present position </param>
        /// <returns></returns>
        private WaferStageStatus GetPositionAndGripperSensor(Boolean canPerformMove = false)
        {
            WaferStageStatus status = new WaferStageStatus();
            WaferStageStatus sensorStatus = new WaferStageStatus();
            Double presentZPosition = 0.0;

            // With the gripper open, both position flags are reported false and the sensors are
            // not read.
            status.GripperClose = GetGripperCloseStatus();
            if (status.GripperClose)//gripper is close and no wafer on pin, should move z to up where the sensor can interrupt the location
            {
                if (canPerformMove)
                {
                    // A Z move is considered only when Z sits strictly between z_load_pos + 0.1
                    // and z_load_up_pos + 0.1 and no wafer is detected. Z then goes to z_down_pos
                    // before the sensors are read.
                    presentZPosition = mChannel.GetFPosition(mAX[IMtoFD(Axis.AxisZ)]);
                    Double zDownPos = Double.Parse(mMcBranch.FindBranch("SWAP_wafer").GetParameter("z_down_pos").Value);
                    Double zLoadPos = Double.Parse(mMcBranch.FindBranch("SWAP_wafer").GetParameter("z_load_pos").Value);
                    Double zLoadUpPos = Double.Parse(mMcBranch.FindBranch("SWAP_wafer").GetParameter("z_load_up_pos").Value);

                    if (presentZPosition > zLoadPos + 0.1 && presentZPosition < zLoadUpPos + 0.1)
                        if (!JudgeWaferExistOnStage())
                            this.AxisMovePosition(Axis.AxisZ, zDownPos);
                }
                sensorStatus = GetExchangePositionSensor();
                status.WaferLoadPosExist = sensorStatus.WaferLoadPosExist;
                status.WaferUnLoadPosExist = sensorStatus.WaferUnLoadPosExist;
                // Z is sent back to the recorded height if it moved by more than 0.001. With
                // canPerformMove false, presentZPosition stays 0.0, but this restore is skipped as
                // well.
                if (canPerformMove)
                    if (Math.Abs(mChannel.GetFPosition(mAX[IMtoFD(Axis.AxisZ)]) - presentZPosition) > 0.001)
                        this.AxisMovePosition(Axis.AxisZ, presentZPosition);
            }
            else
            {
                status.WaferLoadPosExist = false;
                status.WaferUnLoadPosExist = false;
            }

            return status;
        }

        /// <summary>
        /// 抓取gripper使用磁簧的狀態
        /// </summary>
        /// <returns></returns>
        private Boolean GetGripperCloseStatus()
        {
            Boolean status = true;

            Int32 digitalInput165 = ReadDigitalInput((Byte)InputDigitalBoard.D0Grip);

            // Compares the whole D0Grip word, not single bits: exactly 90 means open, exactly 165
            // means closed, and any other value is logged and reported as closed.
            switch (digitalInput165)
            {
                case 90:
                    status = false;
                    break;

                case 165:
                    status = true;
                    break;

                default:
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, "Gripper is not in position");
                    break;
            }
            return status;
        }
        #endregion

        /// <summary>
        /// 取得Chuck真空值，並依據不同感測器值做換算
        /// </summary>
        /// <returns></returns>
        private Double GetChuckVacuumValue()
        {
            Double result = ReadVacuumSensor(0);
            // With mIsVacuumIncrease false, the raw reading is rescaled; with the defaults factor
            // 1.0 and offset 1000, raw -300 becomes 700. When true, the raw value is returned
            // unchanged.
            if (mIsVacuumIncrease)
            {
            }
            else
            {
                result = result * mVacuumSensorFactor + mVacuumSensorOffset;
            }

            return result;
        }

        private Double GetChuckVacuumDischarge()
        {
            // Same scaling as GetChuckVacuumValue, applied to the I16VacDischarge channel.
            Double result = ReadVacuumSensor((Byte)InputRegulatorBoard.I16VacDischarge);
            if (mIsVacuumIncrease)
            {
            }
            else
            {
                result = result * mVacuumSensorFactor + mVacuumSensorOffset;
            }
            return result;
        }

        /// <summary>
        /// 取得FactoryVacuum (need further cofficients for conversion)
        /// </summary>
        /// <returns></returns>
        private Double GetFactoryVacuumValue()
        {
            // Returns the raw ANALOG_INPUT value; GetSafeStatus applies mVacuumOffset and
            // mVacuumFactor.
            return ReadInput((Byte)Equipment.Regulator.FactoryVacuum);
        }

        /// <summary>
        /// 取得F Pressure (need further cofficients for conversion)
        /// </summary>
        /// <returns></returns>
        private Double GetFactoryPressureValue()
        {
            // Returns the raw ANALOG_INPUT value; GetSafeStatus applies mFactoryPressureOffset and
            // mFactoryPressureFactor.
            return ReadInput((Byte)Equipment.Regulator.FactoryPressure);
        }

        /// <summary>
        /// 開啟真空
        /// </summary>
        private void TurnVacuumOpen()
        {
            // Sets the VacuumUp output bit, which TurnVacuumClose clears. The vent bit is driven
            // separately by TurnVentOn and TurnVentOff.
            WriteOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.VacuumUp, true);
        }

        private void TurnVentOn()
        {
            WriteOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.Vent, true);
        }

        private void TurnVentOff()
        {
            WriteOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.Vent, false);
        }

        /// <summary>
        /// 關閉真空
        /// </summary>
        private void TurnVacuumClose()
        {
            WriteOutput((Byte)OutputDigitalBoard.D0Vac, (Byte)DOutputP0Bit.VacuumUp, false);
        }

        #endregion

        /// <summary>
        /// Rz軸Encoder的範圍調整
        /// </summary>
        private void RzRangeStandardize()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "RzRangeStandardize ---->>>");
            Int32 overTime = 10000;
            // Waits up to 10000 ms for Rz to stop first, so the feedback read afterwards has
            // settled. A timeout throws out of this helper.
            mChannel.WaitMotionEnd(mAX[IMtoFD(Axis.AxisRz)], overTime);
            Double currentPosition = mChannel.GetFPosition(mAX[IMtoFD(Axis.AxisRz)]);
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Current Position:{0}", currentPosition);
            // Positions already in (-360, 0] are left alone. Anything above 0, or at or below
            // -360, is normalised by MathLib.StdRz0ToN360 and written back as the feedback
            // position, which relabels the angle without moving the axis.
            if (currentPosition > 0 || currentPosition <= -360)
            {
                MathLib.StdRz0ToN360(ref currentPosition);
                mChannel.SetFPosition(mAX[IMtoFD(Axis.AxisRz)], currentPosition);
                Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Set Position:{0}", currentPosition);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "RzRangeStandardize ---<<<");
        }

        /// <summary>
        /// Rz 正\負角度 最短距離路徑計算
        /// </summary>
        /// <param name="targetPos">目的位置</param>
        /// <returns>移動量</returns>
        private Double RzRouterStandardize(Double targetPos)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "RzRouterStandardize(TargetPos:{0}) --->>> ", targetPos);

            Double currentPos = mChannel.GetFPosition(mAX[IMtoFD(Axis.AxisRz)]);
            // Distances over 180 in magnitude are folded the other way by 360. Example: current
            // -10 and target -350 give -340, folded to +20. A difference of exactly 180 or -180 is
            // kept as it is.
            Double distance = targetPos - currentPos;

            if (Math.Abs(distance) > 180)
            {
                if (distance > 0)
                    distance = distance - 360;
                else
                    distance = distance + 360;
            }

            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "RzRouterStandardize ---<<< (distance:{0})", distance);

            return distance;



        }


        #region 小工具
        /// <summary>
        /// Int32 convert to ProgramBuffer Enum type
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private ACS.SPiiPlusNET.ProgramBuffer IntConvertToProgramBufferEnum(Int32 i)
        {
            // Example: a defined buffer number such as 2 casts straight through; a number the enum
            // does not define falls back to ACSC_NONE.
            if (System.Enum.IsDefined(typeof(ACS.SPiiPlusNET.ProgramBuffer), i))
            {
                return (ACS.SPiiPlusNET.ProgramBuffer)i;
            }
            else
                return ACS.SPiiPlusNET.ProgramBuffer.ACSC_NONE;
        }

        /// <summary>
        /// 停止所有程式
        /// </summary>
        private void StopAllBuffer()
        {
            // Covers buffers 1 to 9 only; buffer 0 and buffer 12 fall outside this loop.
            for (Int32 i = 1; i < 10; i++)
            {
                StopBuffer(i);
            }
        }

        /// <summary>
        /// 執行ACS 程式 方便使用
        /// </summary>
        /// <param name="bufferNo"></param>
        /// <param name="waitMillSeconds"></param>
        /// <param name="wait"></param>
        /// <param name="label"></param>
        public void ExecuteBuffer(Int32 bufferNo, Int32 waitMillSeconds, Boolean wait = true, String label = null)
        {
            try
            {

                // A running buffer is stopped first, so the run starts fresh. A null or empty
                // label runs the buffer with no label.
                if ((mChannel.GetProgramState((ProgramBuffer)bufferNo) & ProgramStates.ACSC_PST_RUN) != 0)
                {
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);
                }

                if (String.IsNullOrEmpty(label))
                {
                    mChannel.RunBuffer((ProgramBuffer)bufferNo, null);
                }
                else
                {
                    mChannel.RunBuffer((ProgramBuffer)bufferNo, label);
                }

                // With wait false, it returns as soon as the buffer is started, as Initialize does
                // for buffers 9 and 12.
                if (wait)
                    mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, waitMillSeconds);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }

        }


        #region PEG function
        public void StartPEG(Equipment.Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "StartPEG  --->>>");
            try
            {
                // Starts the pulse generation that SetPEG armed on this axis.
                mChannel.StartPegNT(mAX[IMtoFD(ax)]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "StartPEG ---<<<");
        }

        public void SetPEG(Double pos, Double interval, Double lastPoint, Equipment.Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "SetPEG  --->>>");
            try
            {
                // Incremental PEG from pos, every interval, up to lastPoint, with pulse width 0.5.
                // It is armed with ACSC_AMF_WAIT, so output starts only on StartPEG. The method
                // then waits up to 5000 ms for the controller to report PEG ready.
                mChannel.PegIncNT(MotionFlags.ACSC_AMF_WAIT, mAX[IMtoFD(ax)], 0.5, pos, interval, lastPoint);
                Int32 timeout = 5000;
                mChannel.WaitPegReadyNT(mAX[IMtoFD(ax)], timeout);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "SetPEG ---<<<");
        }

        public void StopPEG(Equipment.Axis axis)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "StopPEG  --->>>");
            try
            {
                mChannel.StopPegNT(mAX[IMtoFD(axis)]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "StopPEG ---<<<");
        }
        #endregion

        #region Move
        /// <summary>
        /// X、Z軸移動
        /// </summary>
        /// <param name="Params"></param>
        public void Move2Point4Stress(List<MotionParam> Params)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Move2Point4Stress  --->>>");
            try
            {
                // Builds parallel axis and target arrays, so every axis starts in one multi-axis
                // ToPointMAsync call.
                ACS.SPiiPlusNET.Axis[] ax = new ACS.SPiiPlusNET.Axis[Params.Count];
                Double[] pos = new Double[Params.Count];

                for (int i = 0; i < Params.Count; i++)
                {
                    ax[i] = mAX[IMtoFD(Params[i].Ax)];
                    pos[i] = Params[i].Pos;

                    // Only non-Rz axes get the enable and range checks. Rz is sent as an absolute
                    // target with no shortest-path fold and no no-op skip.
                    if (Params[i].Ax != Equipment.Axis.AxisRz)
                    {
                        if (!StatusJudge(Params[i].Ax))
                        {
                            String errorStr = "Message:The status of Axis " + Params[i].Ax.ToString() + " is false .\n";
                            Log.WriteIfEnabled(LogCategory.ERROR, String.Format("Move2Point-Axis{0}", Params[i].Ax), errorStr);
                            throw new DeviceException(((Int32)ErrorCode.PARAMETER_INVALID).ToString());
                        }

                        if (pos[i] > mAxisRange[(Int32)Params[i].Ax].Max || pos[i] < mAxisRange[(Int32)Params[i].Ax].Min)
                        {
                            String errorStr = "Message:The position value is out of range.\n";
                            errorStr += "Message:The range of Axis " + Params[i].Ax.ToString() + " is " + mAxisRange[(Int32)Params[i].Ax].Min.ToString() + " to " + mAxisRange[(Int32)Params[i].Ax].Max.ToString() + ".\n";
                            errorStr += "Message:The position user specify is " + pos[i].ToString() + ".\n";
                            errorStr += "Message:Please check your position entered whether it is wrong. ";
                            errorStr += string.Format("ErrorCode:{0:x}", (Int32)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE);
                            Log.WriteIfEnabled(LogCategory.ERROR, "AxisMovePosition", errorStr);
                            throw new DeviceException(((Int32)ErrorCode.WAFER_STAGE_POSITION_OUT_OF_RANGE).ToString());
                        }
                    }
                    Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Move Axis {0}, Target Position:{1}", Params[i].Ax.ToString(), pos[i]);
                }

                mChannel.ToPointMAsync(ACS.SPiiPlusNET.MotionFlags.ACSC_NONE, ax, pos);


                // We can also wait couple second so that motion starts
                Int32 timeout = 5000;

                // any code that should be executed after motion started
                // for all axes

                for (int i = 0; i < Params.Count; i++)
                {
                    // make the axis hold at the end of motion (with closed loop)
                    mChannel.WaitMotionEnd(ax[i], timeout * 2);

                    // end the sequance in order to remain in closed-loop
                    mChannel.EndSequence(ax[i]);

                    // Rz is normalised after it stops, as in Move2Point.
                    if (Params[i].Ax == Equipment.Axis.AxisRz)
                    {
                        RzRangeStandardize();
                    }
                }

            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            catch (Exception e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG_INFO, "WaferStage", "Move2Point4Stress ---<<<");
        }
        #endregion

        #region 驅動器 log    
        /// <summary>
        /// 取得錯誤產生之時驅轉器目前狀態，包含軸使能量與位置量。
        /// </summary>
        private void ReadErrorStatus()
        {
            String ErrorStr = null;
            // Takes five snapshots 10 ms apart. Each logs the enable flag, reference and feedback
            // position, and full motor state for the Equipment.Axis values 0 to 3.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Equipment.Axis ax;
                    ax = (Equipment.Axis)j;
                    var axName = "Axis." + ax.ToString();
                    ErrorStr = axName + "'s Enable Status is ";
                    ErrorStr += Convert.ToBoolean(mChannel.GetMotorState(mAX[IMtoFD(ax)]) & MotorStates.ACSC_MST_ENABLE).ToString();
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, ErrorStr);

                    ErrorStr = axName + "'s SetPosition Status is ";
                    ErrorStr += mChannel.GetRPosition(mAX[IMtoFD(ax)]).ToString();
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, ErrorStr);

                    ErrorStr = axName + "'s ActualPosition Status is ";
                    ErrorStr += mChannel.GetFPosition(mAX[IMtoFD(ax)]).ToString();
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, ErrorStr);

                    ErrorStr = axName + "'s MotorStates Status is ";
                    MotorStates motorState = mChannel.GetMotorState(mAX[IMtoFD(ax)]);
                    ErrorStr += motorState.ToString();
                    Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, ErrorStr);
                }
                System.Threading.Thread.Sleep(10);
            }
        }

        private void ErorMsg(COMException ex)
        {
            // Dumps drive status first, then logs and throws a new Exception whose message is the
            // HRESULT in hex, keeping the original as InnerException. Example: ErrorCode 3260
            // gives the message 0xCBC.
            ReadErrorStatus();
            String ErrorStr = "Error from " + ex.Source + "\n";
            ErrorStr = ErrorStr + ex.Message + "\n";
            ErrorStr = ErrorStr + "HRESULT:" + string.Format("0x{0:X}", ex.ErrorCode);
            Log.WriteIfEnabled(LogCategory.EXCEPTION, mSource, ErrorStr);

            throw new Exception(string.Format("0x{0:X}", ex.ErrorCode), ex);
        }

        private void ErorMsg(ACSException ex)
        {
            // Same message and wrapping as the COM overload, without the status dump but with a
            // WriteExceptionCatch entry. Callers further up therefore see a plain Exception, not
            // an ACSException, once an error has passed through here.
            String ErrorStr = "Error from " + ex.Source + "\n";
            ErrorStr = ErrorStr + ex.Message + "\n";
            ErrorStr = ErrorStr + "HRESULT:" + string.Format("0x{0:X}", ex.ErrorCode);
            Log.WriteIfEnabled(LogCategory.EXCEPTION, mSource, ErrorStr);
            Log.WriteExceptionCatch(mSource, ex);
            throw new Exception(string.Format("0x{0:X}", ex.ErrorCode), ex);
        }

        private void ErorMsg(Exception ex)
        {
            // Logs the source and message, then rethrows the same exception object, so
            // DeviceException and already-wrapped errors keep their type.
            String ErrorStr = "Error from " + ex.Source + "\n";
            ErrorStr = ErrorStr + ex.Message + "\n";
            ErrorStr = ErrorStr + "HRESULT:" + string.Format("0x{0:X}", ex.Message);
            Log.WriteIfEnabled(LogCategory.EXCEPTION, mSource, ErrorStr);

            throw ex;
        }

        private Int32 IMtoFD(Equipment.Axis axis)
        {
            /*
           Axis Type ACS Form d=0~(Sys.Naxes-1)
           X AXIS 1 0
           Y AXIS 0 1
           Z AXIS 4 2
           Rz AXIS 5 3
          */
            Int32 returnAxis = 0;

            // Maps Equipment.Axis to the controller axis number used to index mAX: Y gives 0, X
            // gives 1, Z gives 4, Rz gives 5, and ALL or any other value gives 6, which mAX holds
            // as ACSC_NONE.
            switch (axis)
            {
                case Equipment.Axis.AxisX:
                    returnAxis = 1;
                    break;
                case Equipment.Axis.AxisY:
                    returnAxis = 0;
                    break;
                case Equipment.Axis.AxisZ:
                    returnAxis = 4;
                    break;
                case Equipment.Axis.AxisRz:
                    returnAxis = 5;
                    break;
                case Equipment.Axis.ALL:
                    returnAxis = 6;
                    break;
                default:
                    returnAxis = 6;
                    break;
            }
            return returnAxis;
        }

        private Int32 FDtoIM(Int32 axis)
        {
            /*
          Axis Type ACS Form d=0~(Sys.Naxes-1)
          X AXIS 1 0
          Y AXIS 0 1
          Z AXIS 4 2
          Rz AXIS 5 3
         */
            Int32 returnAxis = 0;

            // Reverse mapping from controller number: 0 gives 0, 5 gives 1, 1 gives 2, 4 gives 3,
            // and 6 or any other number gives 4.
            switch (axis)
            {
                case 1:
                    returnAxis = 2;
                    break;
                case 0:
                    returnAxis = 0;
                    break;
                case 4:
                    returnAxis = 3;
                    break;
                case 5:
                    returnAxis = 1;
                    break;
                case 6:
                    returnAxis = 4;
                    break;
                default:
                    returnAxis = 4;
                    break;
            }
            return returnAxis;
        }

        /// <summary>
        /// 判斷絕對位置或是相對位置的差值，以判定是否需要移動
        /// </summary>
        /// <param name="ax"></param>
        /// <param name="destPosition">相對位置，或是絕對位置</param>
        /// <param name="isRealtiveMode"></param>
        /// <returns></returns>
        private Boolean JudgeMoveOrNotByDifferenceValue(Equipment.Axis ax, Double destPosition, Boolean isRealtiveMode)
        {
            Double actualPosition = 0.0;
            Double differenceValue = 0.0;
            Double movingThreshold = 0.0;
            // Relative mode judges the distance itself. Absolute mode reads the feedback through
            // AxisFeedBackPosition, which for Rz also waits for motion to end and normalises.
            if (isRealtiveMode)
            {
                differenceValue = Math.Abs(destPosition);
            }
            else
            {
                actualPosition = this.AxisFeedBackPosition(ax);
                differenceValue = Math.Abs(actualPosition - destPosition);
            }
            // All four axes share a 0.00001 threshold; Axis.ALL or any other value returns false,
            // so callers skip the move. Example: feedback 10.000005 and target 10 differ by
            // 0.000005, so no move is made.
            switch (ax)
            {
                case Equipment.Axis.AxisRz:
                    movingThreshold = 0.00001;
                    break;
                case Equipment.Axis.AxisY:
                case Equipment.Axis.AxisX:
                case Equipment.Axis.AxisZ:
                    movingThreshold = 0.00001;
                    break;
                default:
                    return false;
            }

            if (differenceValue < movingThreshold)
            {
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, String.Format("Don't need move, position dest {0}, position now {1}", destPosition, actualPosition));
                Log.WriteIfEnabled(LogCategory.INFORMATION, mSource, String.Format("Don't need move, difference value {0}, less than {1}", differenceValue, movingThreshold));
                return false;
            }

            return true;
        }
        #endregion

        #endregion

        #endregion Private Method
    }
}
