/*
 * Simulated wafer stage driver that stands in for the hardware behind WaferStageDriverInterface.
 * Motion, I/O, connection and buffer commands return without effect, and a few queries return
 * fixed constants. The class keeps no fields, so nothing carries from one call to the next and
 * call order makes no difference to any result.
 */
using Cimetrix.CimControlFramework.Configuration;
using TALTALOR.Common.Equipment;
using System;
using System.Collections.Generic;

namespace TALTALOR.Peripheral.Norlerio.WaferStages.S1M1
{
    /// <summary>
    /// With no fields, every instance answers identically, and ConnectServer or Initialize need not
    /// precede any other call.
    /// </summary>
    public class WaferStageDriverSim : WaferStageDriverInterface
    {
        /// <summary>
        /// Ignores the axis, so enabling or disabling any axis, even repeatedly, leaves nothing to
        /// observe.
        /// </summary>
        public void AxisDisable(Axis ax)
        {
        }

        public void AxisEnable(Axis ax)
        {
        }

        /// <summary>
        /// Returns 0 for every axis because moves store nothing; for example, AxisMovePosition(ax,
        /// 10) followed by this call still gives 0.
        /// </summary>
        public double AxisFeedBackPosition(Axis ax)
        {
            return 0;
        }

        /// <summary>
        /// Returns 1.5 for every axis whatever AxisSetVelocity was given; setting 3 and reading
        /// back yields 1.5.
        /// </summary>
        public double AxisGetVelocity(Axis ax)
        {
            return 1.5;
        }

        /// <summary>
        /// Returns at once, so a caller waiting on homing proceeds with no delay, and the feedback
        /// position stays 0.
        /// </summary>
        public void AxisHome(Axis ax)
        {
        }

        public void AxisMovePosition(Axis ax, double position)
        {
        }

        public void AxisMoveRelative(Axis ax, double distance)
        {
        }

        public void AxisSetVelocity(Axis ax, double velocity)
        {
        }

        /// <summary>
        /// The connection string is never read, so any value, including null or empty, is accepted
        /// without error.
        /// </summary>
        public void ConnectServer(string connectstr)
        {
        }

        public void DisconnectServer()
        {
        }

        /// <summary>
        /// The branch argument is not read, so no motion controller configuration is applied.
        /// </summary>
        public void DownloadMC(Branch mcBranch)
        {
        }

        /// <summary>
        /// Constructs a new WaferStageStatus on each call, so callers get separate objects holding
        /// only the constructor's values.
        /// </summary>
        public WaferStageStatus GetStatus()
        {
            return new WaferStageStatus();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// The list is not enumerated, so a null or empty list is accepted.
        /// </summary>
        public void Move2Point(List<MotionParam> param)
        {
        }

        /// <summary>
        /// Returns 2.45 for every register. Because the interface member with this signature
        /// returns void and is implemented explicitly below, this overload is reached only through
        /// a WaferStageDriverSim-typed reference.
        /// </summary>
        public double ReadInput(InReg id)
        {
            return 2.45;
        }

        public void SetConfig(MoveMode mode)
        {
        }

        public void Terminate()
        {
        }

        /// <summary>
        /// Writes are discarded, so ReadInput on the same register still returns 2.45 afterwards.
        /// </summary>
        public void WriteOutput(OutReg id, bool value)
        {
        }

        /// <summary>
        /// Returns 1.5 while AxisFeedBackPosition returns 0, so a caller subtracting feedback from
        /// reference sees a constant 1.5 on every axis.
        /// </summary>
        public double AxisReferencePosition(Axis ax)
        {
            return 1.5;
        }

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

        public void StressMeasure(List<MotionParam> Params, double StartPos, double interval, double lastPoint)
        {
            throw new NotImplementedException();
        }

        public void StopBuffer(int bufferNo)
        {
            throw new NotImplementedException();
        }

        public void SetMoveParams(MoveMode mode)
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
        /// Explicit interface implementation: a call made through a WaferStageDriverInterface
        /// reference binds here, not to the public double-returning overload above.
        /// </summary>
        void WaferStageDriverInterface.ReadInput(InReg id)
        {
            throw new NotImplementedException();
        }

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

        public void StressMeasure(List<MotionParam> motionParams, double startPos, double interval, double lastPoint, ref double RzStartPosition, ref List<double> RzArray, ref List<double> fsArray)
        {
            throw new NotImplementedException();
        }

        public void StressMeasure(List<MotionParam> motionParams, double startPos, double interval, double lastPoint, ref int rzIndex, ref List<double> rzArray, ref List<double> fsArray)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Focus-on-the-fly enable and disable both return without effect, so toggling them in any
        /// order is accepted.
        /// </summary>
        public void EnableFocusOnTheFly()
        {
        }

        public void DisableFocusOnTheFly()
        {
        }

        /// <summary>
        /// Returns immediately without waiting the given milliseconds, and the label is not read.
        /// </summary>
        public void ExecuteBuffer(int bufferNo, int waitMillSeconds, string label = null)
        {
        }

        /// <summary>
        /// The wait flag, the delay and the label are all not read, so both true and false return
        /// at once.
        /// </summary>
        public void ExecuteBuffer(int bufferNo, int waitMillSeconds, bool wait = true, string label = null)
        {
        }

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
