/*
 * Drives a four-axis wafer stage through an ACS SPiiPlus controller over Ethernet TCP, holding one
 * Api channel, the controller axis handles and per-axis travel limits. Callers construct the
 * driver, call ConnectServer, then DownloadMC, which stores the configuration Branch and reads the
 * limits; every later method that looks up parameters (homing, SetMoveParams, ReadInput) uses that
 * stored Branch, so DownloadMC must come first. Initialize runs controller buffers 1 to 5 in turn
 * and then homes each axis, and homing builds a motion program in buffer 8 and runs it. Move
 * methods check the axis enable bit and the stored range before commanding motion, and controller
 * errors caught in these methods are logged and rethrown as a plain Exception whose message
 * carries the error code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

using Cimetrix.CimControlFramework.Configuration;
using ACS.SPiiPlusNET;
using TALTALOR.Common.Equipment;
using TALTALOR.Common.Logging;

using Axis = TALTALOR.Common.Equipment.Axis;
using AcsAxis = ACS.SPiiPlusNET.Axis;

namespace TALTALOR.Peripheral.Norlerio.WaferStages.S1M1
{
    /// <summary>
    /// Implements WaferStageDriverInterface; only connection, initialization, status, single- and
    /// multi-axis moves, homing, enable/disable, velocity, position, analog input and digital
    /// output have bodies that talk to the controller.
    /// </summary>
    public class WaferStageDriver : WaferStageDriverInterface
    {
        #region Private Variables
        //Axis有效行程
        private Range[] mAxisRange;
        //运动控制器的各轴对象
        private AcsAxis[] mAX;
        //运动控制器Channel封装
        private Api mChannel;
        //Messager配置分支器   
        private Branch mMcBranch;
        //Log来源字符串
        private string mSource = "WaferStageDriver";
        //运动控制器等待时间
        private int timeout = 5000;
        #endregion
        /// <summary>
        /// Constructor 构建函数
        /// </summary>
        public WaferStageDriver()
        {
            // Creates the channel object without opening a connection; ConnectServer does that.
            // Any caught error goes to ErorMsg, which rethrows, so a failure here aborts
            // construction.
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Constructor --->>>");
            try
            {
                mAxisRange = new Range[4] { new Range(), new Range(), new Range(), new Range() };
                mAX = new AcsAxis[5] { AcsAxis.ACSC_AXIS_0, AcsAxis.ACSC_AXIS_1, AcsAxis.ACSC_AXIS_2, AcsAxis.ACSC_AXIS_3, AcsAxis.ACSC_NONE };
                this.mChannel = new Api();
            }
            catch (COMException e)
            {
                ErorMsg(e);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Constructor ---<<<");
        }

        /// <summary>
        /// 建立与Server连接
        /// </summary>
        /// <param name="connectstr">连接IP地址或名称</param>
        public void ConnectServer(string connectstr)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Connect --->>>");
            try
            {
                // The port is a fixed local value; only the host string comes from the caller.
                int ACSC_SOCKET_STREAM_PORT = 701;
                // Opens the TCP link that every other controller call on mChannel depends on.
                mChannel.OpenCommEthernetTCP(connectstr, ACSC_SOCKET_STREAM_PORT);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Connect ---<<<");
        }

        /// <summary>
        /// 断开与Server连接
        /// </summary>
        public void DisconnectServer()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Disconnect --->>>");
            try
            {
                // Closes the link opened by ConnectServer; calls on mChannel after this fail and
                // are rethrown through ErorMsg.
                mChannel.CloseComm();
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Disconnect ---<<<");
        }

        /// <summary>
        /// Download Control Params(状态参数写入运动控制器)
        /// ParamsList的Parameters是 ctrl_params_(mode)Mode   
        /// </summary>
        /// <param name="mcBranch">参数列表 Params(PVT,MSS,UDV,...)</param>
        public void DownloadMC(Branch mcBranch)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "DownloadMC --->>>");
            // Stored before anything else so SetMoveParams below, and later AxisHome and
            // ReadInput, can search it.
            this.mMcBranch = mcBranch;
            try
            {
                // Walks Axis values 0 to 3; the node name uses the Axis value's ToString text, so
                // each axis needs its own axis_range node with lower_boundary and upper_boundary
                // parameters.
                for (Axis i = 0; (int)i < 4; i++)
                {
                    // double.Parse throws on a missing or non-numeric value; that lands in the
                    // general catch and is rethrown unchanged by ErorMsg(Exception).
                    this.mAxisRange[(int)i].Min = double.Parse(mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.move_params.axis_range.{i.ToString()}")).GetParameter("lower_boundary").Value);
                    this.mAxisRange[(int)i].Max = double.Parse(mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.move_params.axis_range.{i.ToString()}")).GetParameter("upper_boundary").Value);
                }
                // Leaves the controller loaded with MSS-mode control and move parameters; AxisHome
                // switches to UDV and back to MSS when it finishes.
                this.SetMoveParams(MoveMode.MSS);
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
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "DownloadMC ---<<<");
        }

        /// <summary>
        /// WaferStage初始化
        /// Indexer and Rotation Initialization;
        /// Z Initialization;
        /// Z Feed Back Calibration
        /// </summary>
        public void Initialize()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Initialize --->>>");
            try
            {
                // Buffers 1 to 5 are handled strictly in order: each is stopped if its RUN bit is
                // set, started afresh, and waited on for up to 10000 ms before the next one
                // starts.
                int bufferNo = 1;
                // The program state is a bit set, so the RUN flag is tested with a bitwise AND
                // rather than compared for equality.
                if (((int)mChannel.GetProgramState((ProgramBuffer)bufferNo) & (int)ProgramStates.ACSC_PST_RUN) != 0)
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);
                mChannel.RunBuffer((ProgramBuffer)bufferNo);
                mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, 10000);
                int cnt = 10000;
                while (cnt < 10000)
                {
                    if (((int)ProgramStates.ACSC_PST_RUN) != (int)mChannel.GetProgramState((ProgramBuffer)bufferNo))
                    {
                        Thread.Sleep(20);
                        cnt++;
                    }
                    else
                        break;
                }

                bufferNo = 2;
                if (((int)mChannel.GetProgramState((ProgramBuffer)bufferNo) & (int)ProgramStates.ACSC_PST_RUN) != 0)
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);
                mChannel.RunBuffer((ProgramBuffer)bufferNo);
                mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, 10000);
                cnt = 10000;
                while (cnt < 10000)
                {
                    if (((int)ProgramStates.ACSC_PST_RUN) != (int)mChannel.GetProgramState((ProgramBuffer)bufferNo))
                    {
                        Thread.Sleep(20);
                        cnt++;
                    }
                    else
                        break;
                }
                bufferNo = 3;
                if (((int)mChannel.GetProgramState((ProgramBuffer)bufferNo) & (int)ProgramStates.ACSC_PST_RUN) != 0)
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);
                mChannel.RunBuffer((ProgramBuffer)bufferNo);
                mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, 10000);
                cnt = 10000;
                while (cnt < 10000)
                {
                    if (((int)ProgramStates.ACSC_PST_RUN) != (int)mChannel.GetProgramState((ProgramBuffer)bufferNo))
                    {
                        Thread.Sleep(20);
                        cnt++;
                    }
                    else
                        break;
                }
                bufferNo = 4;
                if (((int)mChannel.GetProgramState((ProgramBuffer)bufferNo) & (int)ProgramStates.ACSC_PST_RUN) != 0)
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);
                mChannel.RunBuffer((ProgramBuffer)bufferNo);
                mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, 10000);
                cnt = 10000;
                while (cnt < 10000)
                {
                    if (((int)ProgramStates.ACSC_PST_RUN) != (int)mChannel.GetProgramState((ProgramBuffer)bufferNo))
                    {
                        Thread.Sleep(20);
                        cnt++;
                    }
                    else
                        break;
                }

                bufferNo = 5;
                if (((int)mChannel.GetProgramState((ProgramBuffer)bufferNo) & (int)ProgramStates.ACSC_PST_RUN) != 0)
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);
                mChannel.RunBuffer((ProgramBuffer)bufferNo);
                mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, 10000);
                cnt = 10000;
                while (cnt < 10000)
                {
                    if (((int)ProgramStates.ACSC_PST_RUN) != (int)mChannel.GetProgramState((ProgramBuffer)bufferNo))
                    {
                        Thread.Sleep(20);
                        cnt++;
                    }
                    else
                        break;
                }

                // Axes are homed one at a time in this order: indexer, Y rotation, X, then Z; each
                // AxisHome call runs its own program to completion before the next begins.
                AxisHome(Axis.ACSC_INDEXER);

                AxisHome(Axis.ACSC_YRTATION);

                AxisHome(Axis.ACSC_XAXIS);

                AxisHome(Axis.ACSC_ZAXIS);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Initialize ---<<<");
        }

        /// <summary>
        /// WaferStage Terminate
        /// -Disable X, Y, Z Axis;
        /// -Exit buffer
        /// </summary>
        public void Terminate()
        {

            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Terminate --->>>");
            try
            {
                // A local timeout of 5000 ms hides the field of the same value.
                int timeout = 5000;
                // Disables all motors, then waits up to 5000 ms each only for controller axes 2
                // and 3 to report disabled.
                mChannel.DisableAll();
                for (int i = 2; i < 4; i++)
                    this.mChannel.WaitMotorEnabled(mAX[i], 0, timeout);
                // Stops program buffers 2 and 3.
                for (int i = 2; i < 4; i++)
                    mChannel.StopBuffer((ProgramBuffer)i);

            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Terminate ---<<<");
        }


        /// <summary>
        /// GetStatus 取得WaferStage状态
        /// </summary>
        public WaferStageStatus GetStatus()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "GetStatus --->>>");
            // WaferOnStage and ChuckVacuum are always returned as false and 0; only the per-axis
            // fields come from the controller.
            WaferStageStatus status = new WaferStageStatus();
            try
            {
                status.WaferOnStage = false;
                status.ChuckVacuum = 0d;
                // For each of axes 0 to 3, reads the enable bit of the motor state, the reference
                // position, the feedback position and the velocity into AxisSt, which must have at
                // least four entries.
                for (int i = 0; i < 4; i++)
                {
                    status.AxisSt[i].Enable = Convert.ToBoolean((int)mChannel.GetMotorState(mAX[i]) & (int)MotorStates.ACSC_MST_ENABLE);
                    status.AxisSt[i].SetPosition = mChannel.GetRPosition(mAX[i]);
                    status.AxisSt[i].ActualPosition = mChannel.GetFPosition(mAX[i]);
                    status.AxisSt[i].Velocity = mChannel.GetVelocity(mAX[i]);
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
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "GetStatus ---<<< ()");
            // Returned only when no error occurred, because ErorMsg always throws.
            return status;
        }

        /// <summary>
        /// WaferStage单轴状态是否正常
        /// </summary>
        /// <param name="ax"></param>
        public bool StatusJudge(Axis ax)
        {
            // Returns only the enable bit of the motor state for one axis. Errors are not caught
            // here, so an ACSException reaches the caller unwrapped, unlike in the other methods.
            WaferStageStatus status = new WaferStageStatus();
            status.AxisSt[(int)ax].Enable = Convert.ToBoolean((int)mChannel.GetMotorState(mAX[(int)ax])
                     & (int)MotorStates.ACSC_MST_ENABLE);
            if (status.AxisSt[(int)ax].Enable)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 多个轴插补运动
        /// </summary>
        public void Move2Point(List<MotionParam> Params)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Move2Point --->>> ()");
            /***********判断需要运动的轴是否符合条件*********/
            int i;
            // All requested axes are validated before any motion is queued, so one disabled or
            // out-of-range axis stops the whole move with no axis started.
            for (i = 0; i < Params.Count; i++)
            {
                string msg = null;
                int code = 0;
                if (!StatusJudge(Params[i].Ax))
                {
                    code = 0x12003;
                    msg += "Message:The status of Axis " + Params[i].Ax.ToString() + " is false .\n";
                    Log.WriteIfEnabled(LogCategory.REGRESSION, string.Format($"Move2Point-Axis{Params[i].Ax}"), msg);
                    // The exception message is the decimal text of the code, so 0x12003 becomes
                    // "73731"; callers parse codes from the message.
                    throw new Exception(code.ToString());
                }

                // Range check against mAxisRange; e.g. with a range of -5 to 150, a target of 151
                // builds the message, which is then logged and thrown as code 0x12001 ("73729").
                if (Params[i].Pos > mAxisRange[(int)Params[i].Ax].Max
                    ||
                    Params[i].Pos < mAxisRange[(int)Params[i].Ax].Min)
                {
                    code = 0x12001;
                    msg += "Message:The position value is out of range.\n";
                    msg += "Message:The range of Axis " + Params[i].Ax.ToString()
                        + " is " + mAxisRange[(int)Params[i].Ax].Min.ToString()
                        + " to "
                        + mAxisRange[(int)Params[i].Ax].Max.ToString()
                        + ".\n";
                    msg += "Message:The position user specify is " + Params[i].Pos.ToString() + ".\n";
                    msg += "Message:Please check your position entered whether it is wrong. ";
                    msg += string.Format("ErrorCode:{0:x} \n", code);
                    Log.WriteIfEnabled(LogCategory.REGRESSION, string.Format($"Move2Point-Axis{Params[i].Ax}"), msg);
                }
                // msg stays null only when the axis passed both checks.
                if (msg != null)
                    throw new Exception(code.ToString());
            }

            Log.WriteIfEnabled(LogCategory.DEBUG, "WaferStage", "Move2Point >> ()");
            try
            {
                // One slot more than the number of axes, because the list passed to GoM and
                // EndSequenceM ends with ACSC_NONE; with an empty Params list the array holds only
                // that terminator.
                AcsAxis[] move_axises = new AcsAxis[Params.Count + 1];

                for (i = 0; i < Params.Count; i++)
                {
                    move_axises[i] = mAX[(int)Params[i].Ax];
                    AcsAxis axis = mAX[(int)Params[i].Ax];
                    double position = Params[i].Pos;
                    // The ACSC_AMF_WAIT flag queues each axis target without starting it, so all
                    // axes in the list begin together when GoM is called.
                    this.mChannel.ToPointAsync(MotionFlags.ACSC_AMF_WAIT, axis, position);

                }
                move_axises[Params.Count] = AcsAxis.ACSC_NONE;
                // Starts every queued axis at once; EndSequenceM is then issued for the same axis
                // list. The method returns once these commands are sent.
                this.mChannel.GoM(move_axises);
                this.mChannel.EndSequenceM(move_axises);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, "WaferStage", "Move2Point ---<<<");
        }

        /// <summary>
        ///  单轴运动
        /// </summary>
        /// <param name="ax"></param>
        /// <param name="position"></param>
        public void AxisMovePosition(Axis ax, double position)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisMovePosition --->>> (Axis:{0} Position:{1})", ax.ToString(), position);
            // Same enable and range checks as Move2Point, for one axis, with the same codes
            // 0x12003 and 0x12001.
            if (!StatusJudge(ax))
            {
                int code = 0x12003;
                string msg = "Message:The status of Axis " + ax.ToString() + " is false .\n";
                Log.WriteIfEnabled(LogCategory.REGRESSION, string.Format($"Move2Point-Axis{ ax}"), msg);
                throw new Exception(code.ToString());
            }
            if (position > mAxisRange[(int)ax].Max
                ||
                position < mAxisRange[(int)ax].Min)
            {
                int code = 0x12001;
                string msg = "Message:The position value is out of range.\n";
                msg += "Message:The range of Axis " + ax.ToString()
                    + " is " + mAxisRange[(int)ax].Min.ToString()
                    + " to "
                    + mAxisRange[(int)ax].Max.ToString()
                    + ".\n";
                msg += "Message:The position user specify is " + position.ToString() + ".\n";
                msg += "Message:Please check your position entered whether it is wrong. ";

                msg += string.Format("ErrorCode:{0:x}", code);
                Log.WriteIfEnabled(LogCategory.REGRESSION, "AxisMovePosition", msg);
                throw new Exception(code.ToString());
            }

            try
            {
                // A local timeout of 5000 ms hides the field; the wait below allows twice that,
                // 10000 ms.
                int timeout = 5000;
                // Absolute point-to-point move (no flags), then a blocking wait for the motion to
                // end, so unlike Move2Point this method returns only after the axis has stopped or
                // the wait fails.
                this.mChannel.ToPoint(MotionFlags.ACSC_NONE, mAX[(int)ax], position);
                this.mChannel.WaitMotionEnd(mAX[(int)ax], timeout*2);
                mChannel.EndSequence(mAX[(int)ax]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisMovePosition ---<<<");
        }

        public void AxisMoveRelative(Axis ax, double distance)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisMoveRelative --->>> (Axis:{0} distance:{1})", ax.ToString(),distance);
            if (!StatusJudge(ax))
            {
                int code = 0x12003;
                string msg = "Message:The status of Axis " + ax.ToString() + " is false .\n";
                Log.WriteIfEnabled(LogCategory.REGRESSION, string.Format($"Move2Point-Axis{ax}"), msg);
                throw new Exception(code.ToString());
            }

            double RefPosition;
            //设定Axis的运动位置不能超出motor的有效行程范围
            RefPosition = 0.0;
            double position = 0.0;
            // The target is built from the reference position, not the feedback position; e.g.
            // RPOS 10 and distance 2.5 give 12.5, which is then checked against the axis range.
            RefPosition = this.mChannel.GetRPosition(mAX[(int)ax]);
            position = RefPosition + distance;

            if (position > mAxisRange[(int)ax].Max
                ||
                position < mAxisRange[(int)ax].Min)
            {
                int code = 0x12001;
                string msg = "Message:The distance value is out of range.\n";
                msg += "Message:The range of Axis " + ax.ToString()
                    + " is " + mAxisRange[(int)ax].Min.ToString()
                    + " to "
                    + mAxisRange[(int)ax].Max.ToString()
                    + ".\n";
                msg += "Message:The distance user specify is " + distance.ToString() + ".\n";
                msg += "Message:The position will move to is " + position.ToString() + ".\n";
                msg += "Message:Please check your distance entered whether it is wrong. ";
                msg += string.Format("ErrorCode:{0:x}", code);
                Log.WriteIfEnabled(LogCategory.REGRESSION, "AxisMoveRelative", msg);
                throw new Exception(code.ToString());
            }

            try
            {
                int timeout = 5000;
                // Moves by distance with the relative flag; the absolute target computed above is
                // used only for the range check and the final position check.
                this.mChannel.ToPoint(MotionFlags.ACSC_AMF_RELATIVE, mAX[(int)ax], distance);
                this.mChannel.WaitMotionEnd(mAX[(int)ax], timeout*2);
                mChannel.EndSequence(mAX[(int)ax]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }

            double newRefPosition = 0.0;
            // Feedback position after the move; with target 12.5, a reading of 12.505 passes while
            // 12.52 throws code 0x12005 ("73733") without a log entry.
            newRefPosition = this.mChannel.GetFPosition(this.mAX[(int)ax]);

            // After the move, the feedback position must be within 0.01 of the computed target.
            if (Math.Abs(newRefPosition - position) > 0.01)
            {
                int code = 0x12005;
                throw new Exception(code.ToString());
            }

            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisMoveRelative ---<<<");
        }

        public void AxisHome(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisHome --->>> (Axis:{0})", ax.ToString());
            try
            {
                // Homing runs with UDV-mode parameters; the controller velocity read further down
                // therefore reflects the values written for this mode.
                this.SetMoveParams(MoveMode.UDV);

                int cnt;
                // Buffer 8 is used as scratch space for the homing program, which is rebuilt on
                // every call. The defaults below apply to X; the switch changes them for the other
                // axes.
                int bufferNo = 8;
                int axNo = (int)ax;
                string hitFault = "LL";
                string hitClear = "RL";
                string disHome = "LL";
                double offset1 = 0.5;
                double offset2 = 1.0;
                double offset3 = -0.05;

                // A running program in buffer 8 is stopped first so the buffer can be cleared and
                // rewritten.
                if (((int)mChannel.GetProgramState((ProgramBuffer)bufferNo) & (int)ProgramStates.ACSC_PST_RUN) != 0)
                    mChannel.StopBuffer((ProgramBuffer)bufferNo);

                mChannel.ClearBuffer((ProgramBuffer)bufferNo, 1, 1000);

                // Clears any latched faults before the axis is re-enabled; the program clears them
                // again and sets the default-connection flag.
                mChannel.FaultClear((AcsAxis)axNo);
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format($"FCLEAR({axNo})"));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("MFLAGS({0}).#DEFCON = 1", axNo));

                // Disables and then re-enables the motor, waiting up to the field timeout of 5000
                // ms for each state; these run at once from the host, while the appended lines
                // only run when the buffer starts.
                mChannel.Disable((AcsAxis)axNo);
                mChannel.WaitMotorEnabled((AcsAxis)axNo, 0, timeout);
                mChannel.Enable((AcsAxis)axNo);
                mChannel.WaitMotorEnabled((AcsAxis)axNo, 1, timeout);

                switch (ax)
                {
                    // The indexer gets its own program lines, fault bits and a smaller final jog
                    // factor of -0.02; it also skips the back-off jog appended further down.
                    case Axis.ACSC_INDEXER:
                        mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format($"COMMUT({axNo})"));
                        mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format($"WAIT({200})"));
                        Thread.Sleep(300);
                        mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format($"XCURI({axNo})=5"));
                        mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format($"XCURV({axNo})=20"));
                        hitClear = "SRL";
                        disHome = "SLL";
                        hitFault = "CPE";
                        offset3 = -0.02;
                        break;
                    // Y rotation searches for the RL fault bit instead of LL.
                    case Axis.ACSC_YRTATION:
                        hitFault = "RL";
                        break;
                    // Z uses slower back-off and index-search jogs: 0.1 and 0.2 of the base
                    // velocity instead of 0.5 and 1.0.
                    case Axis.ACSC_ZAXIS:
                        offset1 = 0.1;
                        offset2 = 0.2;
                        break;
                }

                // Sets the FDEF bits for hitClear, disHome and CPE to 0 for the duration of the
                // search; the same three bits are set back to 1 after the position is reset.
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("FDEF({0}).#{1} = 0", axNo, hitClear));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("FDEF({0}).#{1} = 0", axNo, disHome));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("FDEF({0}).#CPE = 0", axNo));

                // Truncated to int, so the jog speeds below are whole multiples of this base.
                int velocity = (int)AxisGetVelocity(ax);//不用乘1000的原因是因为运控卡反算出的值为脉冲数很大
                // First jog runs in the negative direction until the hitFault bit is set; e.g.
                // with a base of 100 the jogs are -100, then 50 back off, then 100 and -5 for the
                // index searches (X defaults).
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("JOG/v ({0}), {1}", axNo, -1 * velocity));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("TILL(FAULT({0}).#{1} = 1)", axNo, hitFault));

                if (ax != Axis.ACSC_INDEXER)
                {
                    // Except on the indexer, jogs back at offset1 times the base until the
                    // hitFault bit clears again.
                    mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("JOG/v ({0}), {1}", axNo, offset1 * velocity));
                    mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("TILL(FAULT({0}).#{1} = 0)", axNo, hitFault));
                }

                // Writing 1 and then 0 to IST.#IND before each jog means the following TILL waits
                // for a new index event rather than an old one.
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("IST({0}).#IND = 1", axNo));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("IST({0}).#IND = 0", axNo));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("JOG/v ({0}), {1}", axNo, offset2 * velocity));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("TILL(IST({0}).#IND = 1)", axNo));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("IST({0}).#IND = 1", axNo));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("IST({0}).#IND = 0", axNo));
                // offset3 is negative, so the final index search reverses direction at a small
                // fraction of the base speed.
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("JOG/v ({0}), {1}", axNo, offset3 * velocity));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("TILL(IST({0}).#IND = 1)", axNo));

                // home_offset is read from a node named after the Axis value's ToString text, so
                // each homed axis needs its own enc_ node.
                double offset = double.Parse(mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.ms_params.enc_{ax.ToString()}")).GetParameter("home_offset").Value);
                // Both branches give FPOS = FPOS - IND + offset, which makes the latched index
                // point read as offset; e.g. IND 3.2 and offset -0.5 make the index point -0.5.
                // The split keeps a doubled minus sign out of the program text.
                if (offset < 0)
                    mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("SET FPOS({0}) = FPOS({0})-(IND({0})+{1})", axNo, -1 * offset));
                else
                    mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("SET FPOS({0}) = FPOS({0})-(IND({0})-{1})", axNo, offset));

                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("FDEF({0}).#{1} = 1", axNo, hitClear));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("FDEF({0}).#{1} = 1", axNo, disHome));
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("FDEF({0}).#CPE = 1", axNo));

                // The indexer's XCURI and XCURV, set to 5 and 20 for the search, are raised to 20
                // and 100 once homing is done.
                if (ax == Axis.ACSC_INDEXER)
                {
                    mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("XCURI({0})=20", axNo));
                    mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("XCURV({0})=100", axNo));
                }
                mChannel.AppendBuffer((ProgramBuffer)bufferNo, string.Format("STOP"));

                // Runs the assembled program and blocks for up to 180000 ms for it to end.
                mChannel.RunBuffer((ProgramBuffer)bufferNo);
                mChannel.WaitProgramEnd((ProgramBuffer)bufferNo, 180000);

                cnt = 180000;
                while (cnt < 180000)
                {
                    if (((int)AxisStates.ACSC_AST_MOVE) != (int)mChannel.GetAxisState((AcsAxis)ax))
                    {
                        Thread.Sleep(20);
                        cnt++;
                    }
                    else
                        break;
                }

                // Restores MSS parameters, then drives to 0 through AxisMovePosition, which
                // applies the enable and range checks, so 0 must lie inside the axis range or
                // homing ends with code 0x12001.
                this.SetMoveParams(MoveMode.MSS);
                AxisMovePosition(ax, 0d);

            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisHome ---<<<");
        }

        public void AxisEnable(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisEnable --->>> (Axis:{0})", ax.ToString());
            try
            {
                int timeout = 5000;
                // Enables the axis and waits up to 5000 ms for the enable state to read 1.
                this.mChannel.Enable(mAX[(int)ax]);
                this.mChannel.WaitMotorEnabled(mAX[(int)ax], 1, timeout);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisEnable ---<<<");
        }

        public void AxisDisable(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisEnable --->>> (Axis:{0})", ax.ToString());
            try
            {
                int timeout = 5000;
                // Disables the axis and waits up to 5000 ms for the enable state to read 0.
                this.mChannel.Disable(mAX[(int)ax]);
                this.mChannel.WaitMotorEnabled(mAX[(int)ax], 0, timeout);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisEnable --->>>");
        }



        public void AxisSetVelocity(Axis ax, double velocity)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisSetVelocity --->>> (Axis:{0} Velocity:{1})", ax.ToString(), velocity);
            try
            {
                // Writes the velocity for the axis on the controller; AxisGetVelocity reads this
                // value back, and AxisHome derives its jog speeds from it.
                this.mChannel.SetVelocity(mAX[(int)ax], velocity);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisSetVelocity ---<<< ");
        }

        public double AxisGetVelocity(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisGetVelocity --->>> (Axis:{0})", ax.ToString());
            // Returns 0 only if the read did not complete, but in that case ErorMsg throws, so
            // callers either get the controller value or an exception.
            double velocity = 0d;
            try
            {
                velocity = this.mChannel.GetVelocity(mAX[(int)ax]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisGetVelocity ---<<< (Velocity:{0})", velocity);
            return velocity;
        }

        public double AxisReferencePosition(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, "WaferStage", "AxisReferencePosition >> (Axis:{0})", ax.ToString());
            double position =0d;
            try
            {
                // Reference position of the axis, as opposed to the feedback position returned by
                // AxisFeedBackPosition.
                position = this.mChannel.GetRPosition(mAX[(int)ax]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, "WaferStage", "AxisReferencePosition << (Position:{0})",position);
            return position;
        }

        public double AxisFeedBackPosition(Axis ax)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisFeedBackPosition --->>> (Axis:{0})", ax.ToString());
            double position = 0d;
            try
            {
                position = this.mChannel.GetFPosition(mAX[(int)ax]);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "AxisFeedBackPosition ---<<< (Position:{0})", position);
            return position;
        }

        public double ReadInput(InReg id)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "ReadInput --->>>(InReg id:{0})", id.ToString());
            double position = 0d;
            try
            {
                // Each input needs a node named after the InReg value's ToString text with factor
                // and offset parameters; both are parsed on every call.
                double factor = double.Parse(mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.sn_params.{id.ToString()}")).GetParameter("factor").Value);
                double offset = double.Parse(mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.sn_params.{id.ToString()}")).GetParameter("offset").Value);

                int ind = (int)id;
                // Reads the single element at index (int)id of the controller's ANALOG_INPUT
                // array.
                Object inputValue = mChannel.ReadVariable("ANALOG_INPUT", ProgramBuffer.ACSC_NONE, ind, ind, -1, -1);
                // Linear scaling of the raw reading; e.g. factor 0.01, offset -5 and raw 1200 give
                // 7. Only ACSException is caught, so a parse or cast error reaches the caller
                // unwrapped.
                position = factor * (int)inputValue + offset;
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "ReadInput --->>>(Value:{0})", position);
            return position;
        }


        public void WriteOutput(OutReg id, bool value)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "WriteOutput --->>> (OutReg id:{0})", id.ToString());
            try
            {
                int data = 0x0000;
                // Read-modify-write: the whole DIGITAL_OUTPUT word is read so bits other than the
                // target keep their current state when it is written back.
                Object ret = mChannel.ReadVariable("DIGITAL_OUTPUT", ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
                data = (int)ret;
                Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Read Scalar:{0:x4}", data);

                // For true the mask is just the target bit and is ORed in; for false it is every
                // other bit of the low 16 and is ANDed in. E.g. word 0x0005: ACSC_RELEASE_GRIP
                // true gives 0x0007, ACSC_LINEAR_STAGE_UNCLAMP false gives 0x0004.
                int mask = 0xffff;
                switch (id)
                {
                    case OutReg.ACSC_LINEAR_STAGE_UNCLAMP:
                        mask = value ? 0x0001 : (0xffff & ~0x0001);
                        break;
                    case OutReg.ACSC_RELEASE_GRIP:
                        mask = value ? 0x0002 : (0xffff & ~0x0002);
                        break;
                    case OutReg.ACSC_Y_AXIS_BRK:
                        mask = value ? 0x0004 : (0xffff & ~0x0004);
                        break;
                    case OutReg.ACSC_LASER_OFF:
                        mask = value ? 0x0008 : (0xffff & ~0x0008);
                        break;
                }

                if (value)
                    data |= mask;
                else
                    data &= mask;

                Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Write Scalar:{0:x4}", data);
                // Writes the updated word back in one call.
                mChannel.WriteVariable(data, "DIGITAL_OUTPUT", ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
            }
            catch (ACSException e)
            {
                ErorMsg(e);
            }
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "WriteOutput ---<<<");
        }

        private void SetMoveParams(MoveMode mode)
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, "WaferStage", "SetMoveParams >> (mode:{0})", mode);

            // Four lists indexed by controller axis: y fills slot 0, rz slot 1, x slot 2 and z
            // slot 3, matching the mAX order.
            List<Parameter>[] Params = new List<Parameter>[4];
            for (int i = 0; i < 4; i++)
            {
                Params[i] = new List<Parameter>();
            }

            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Load control parameters.");
            // Control parameters are added first and move parameters second into the same lists,
            // so each list holds both groups in that order.
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{mode.ToString()}_Mode.ws_enc_x")).GetParameters("", Params[2]);
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{mode.ToString()}_Mode.ws_enc_y")).GetParameters("", Params[0]);
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{mode.ToString()}_Mode.ws_enc_rz")).GetParameters("", Params[1]);
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.ctrl_params_{mode.ToString()}_Mode.ws_enc_z")).GetParameters("", Params[3]);

            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Load move parameters.");
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{mode.ToString()}_Mode.x")).GetParameters("", Params[2]);
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{mode.ToString()}_Mode.y")).GetParameters("", Params[0]);
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{mode.ToString()}_Mode.rz")).GetParameters("", Params[1]);
            mMcBranch.FindBranch(string.Format($"EFILM200FUStageMCEFILM200FUStageMC.move_params.mv_params_{mode.ToString()}_Mode.z")).GetParameters("", Params[3]);

            // Parameter names come from the x list; the other three lists must hold the same
            // parameters in the same order and count, or index i misaligns or runs off the end.
            for (int i = 0; i < Params[2].Count(); i++)
            {
                string name = Params[2][i].Name;
                double[] value = new double[4];
                for (int j = 0; j < 4; j++)
                    value[j] = double.Parse(Params[j][i].Value);

                Log.WriteIfEnabled(LogCategory.DEBUG, mSource, string.Format($"name:{name}, [{value[0]},{value[1]},{value[2]},{value[3]}]"));
                // Writes the named controller variable as a four-element array, element j going to
                // axis j; e.g. one parameter across all axes becomes [y, rz, x, z].
                mChannel.WriteVariable(value, name, ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
            }

            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "SetMoveParams ---<<<");
        }

        private void SetCorTable()
        {
            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "SetCorTable() --->>>");

            List<Parameter>[] Params = new List<Parameter>[4];
            for (int i = 0; i < 4; i++)
            {
                Params[i] = new List<Parameter>();
            }

            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "Load control parameters.");
            // Builds one four-element array per parameter name, index j holding axis j, and writes
            // it as SetMoveParams does.
            for (int i = 0; i < Params[0].Count(); i++)
            {
                string name = Params[0][i].Name;
                double[] value = new double[4];
                for (int j = 0; j < 4; j++)
                    value[j] = double.Parse(Params[j][i].Value);

                Log.WriteIfEnabled(LogCategory.DEBUG, mSource, $"name:{name}, [{value[0]},{value[1]},{value[2]},{value[3]}]");
                mChannel.WriteVariable(value, name, ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
            }

            Log.WriteIfEnabled(LogCategory.DEBUG, mSource, "SetCorTable ---<<<");
        }
        #region Private Method

        /// <summary>
        /// COMException处理类
        /// </summary>
        /// <param name="ex"></param>
        private void ErorMsg(COMException ex)
        {
            // Logs the source, message and HRESULT, then throws a new Exception whose message is
            // the hex HRESULT and whose inner exception is the original, so the calling method
            // never continues past its catch.
            string msg = "Error from " + ex.Source + "\n";
            msg += ex.Message + "\n";
            msg += "HRESULT:" + string.Format("0x{0:X}", ex.ErrorCode);
            Log.WriteIfEnabled(LogCategory.REGRESSION, this.mSource, msg);
            throw new Exception(string.Format("0x{0:X}", ex.ErrorCode), ex);
        }

        /// <summary>
        /// SPiiPlusNET运动控制卡错误异常处理
        /// </summary>
        /// <param name="ex"></param>
        private void ErorMsg(ACSException ex)
        {
            // Same handling as the COMException overload, plus a full exception log entry; the
            // rethrown message is the hex error code of the controller error.
            string msg = "Error from " + ex.Source + "\n";
            msg += ex.Message + "\n";
            msg += "HRESULT:" + string.Format("0x{0:X}", ex.ErrorCode);
            Log.WriteIfEnabled(LogCategory.REGRESSION, this.mSource, msg);
            Log.WriteExceptionCatch(mSource, ex);
            throw new Exception(string.Format("0x{0:X}", ex.ErrorCode), ex);
        }

        /// <summary>
        /// Logs and rethrows the same exception object; the message text is used in place of an
        /// error code.
        /// </summary>
        private void ErorMsg(Exception ex)
        {
            string msg = "Error from " + ex.Source + "\n";
            msg += ex.Message + "\n";
            msg += "HRESULT:" + string.Format("0x{0:X}", ex.Message);
            Log.WriteIfEnabled(LogCategory.REGRESSION, this.mSource, msg);
            throw ex;
        }
        #endregion

        #region No Use
        /// <summary>
        /// Members from here on satisfy the interface; most throw NotImplementedException, so any
        /// caller that reaches them gets that exception.
        /// </summary>
        public WaferStageStatus GetInterLockStatus()
        {
            throw new NotImplementedException();
        }

        public WaferStageStatus GetWaferStatus()
        {
            throw new NotImplementedException();
        }

        public double ReadInput(byte id)
        {
            throw new NotImplementedException();
        }
        public void WriteOutput(byte id, byte bitid, bool value)
        {
            throw new NotImplementedException();
        }

        public object ReadVariable(string variableName, int startIndex, int endIndex, int bufferID)
        {
            throw new NotImplementedException();
        }

        public void WriteVariable(string variableName, object variableValue, int startIndex, int endIndex, int bufferID)
        {
            throw new NotImplementedException();
        }

        public int ReadDigitalInput(byte id)
        {
            throw new NotImplementedException();
        }

        public void PrepareLoad()
        {
            throw new NotImplementedException();
        }

        public void Load()
        {
            throw new NotImplementedException();
        }

        public void PrepareUnLoad()
        {
            throw new NotImplementedException();
        }

        public void UnLoad()
        {
            throw new NotImplementedException();
        }

        public double AutoLoad()
        {
            throw new NotImplementedException();
        }

        public void AutoUnLoad()
        {
            throw new NotImplementedException();
        }

        public void GripperOpen()
        {
            throw new NotImplementedException();
        }

        public void GripperClose()
        {
            throw new NotImplementedException();
        }

        public void EdgeAcq()
        {
            throw new NotImplementedException();
        }

        public void ProcessesRepeatabilityModeSet(bool check)
        {
            throw new NotImplementedException();
        }

        public double OrientationAndStress(string label, bool needNotchToZeroRz = false)
        {
            throw new NotImplementedException();
        }

        public void JogRz(Axis ax, double velocity)
        {
            throw new NotImplementedException();
        }

        public void StopAxisMove(Axis ax)
        {
            throw new NotImplementedException();
        }

        public void JogZ(Axis ax, double velocity, double Destination)
        {
            throw new NotImplementedException();
        }

        public void CalcStartPositionOffSet(double rVel, double rzVel, ref double R, ref double Rz)
        {
            throw new NotImplementedException();
        }

        public void StopBuffer(int bufferNo)
        {
            throw new NotImplementedException();
        }

        public WaferStageStatus GetSafeStatus()
        {
            throw new NotImplementedException();
        }

        public WaferStageStatus GetWaferStatusWithoutMove()
        {
            throw new NotImplementedException();
        }

        public WaferStageStatus GetWaferExchangeStatus(ExchangeStatus status)
        {
            throw new NotImplementedException();
        }

        public object ReadVariable(WSVariableType variableType, int startIndex, int endIndex, int bufferID)
        {
            throw new NotImplementedException();
        }

        public void WriteVariable(WSVariableType variableType, object variableValue, int startIndex, int endIndex, int bufferID)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Explicit interface member: a call through a WaferStageDriverInterface reference lands
        /// here and throws, while a call on the class type picks the public double-returning
        /// ReadInput above.
        /// </summary>
        void WaferStageDriverInterface.ReadInput(InReg id)
        {
            throw new NotImplementedException();
        }
        #endregion

        public int ReadDigitalInput(byte id, byte bitID)
        {
            throw new NotImplementedException();
        }

        public double OrientationAndStress(string label)
        {
            throw new NotImplementedException();
        }

        public void SetMoveMode(MoveMode mode)
        {
            throw new NotImplementedException();
        }

        public void StressMeasure(List<MotionParam> motionParams, double startPos, double interval, double lastPoint, ref double rzStartPosition, ref  List<double> rzArray, ref List<double> fsArray)
        {
            throw new NotImplementedException();
        }

        public void StressMeasure(List<MotionParam> motionParams, double startPos, double interval, double lastPoint, ref int rzIndex, ref  List<double> rzArray, ref List<double> fsArray)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The focus and ExecuteBuffer members return at once without touching the controller.
        /// </summary>
        public void EnableFocusOnTheFly() { }

        public void DisableFocusOnTheFly() { }

        public void ExecuteBuffer(int bufferNo, int waitMillSeconds, string label = null) { }

        public void ExecuteBuffer(int bufferNo, int waitMillSeconds, bool wait = true, string label = null) { }

        public void LightTowerClearAlarm()
        {
            throw new NotImplementedException();
        }

        public void LightTowerChangeSignal(LightTowerSignal signal, SignalStatus state)
        {
            throw new NotImplementedException();
        }
    }
}
