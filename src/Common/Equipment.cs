/*
 * Defines the vocabulary shared by the stage and light tower drivers and their host: enums for
 * axes, output bits, sensors and modes, the data classes passed in and out, and the two driver
 * interfaces. A host picks an implementation and calls it only through WaferStageDriverInterface
 * or LightTowerInterface. Axis values double as indexes into WaferStageStatus.AxisSt and into the
 * point arrays the example builds, and LightTowerSignal values double as DIGITAL_OUTPUT2 bit
 * numbers. The configuration Branch type is imported for DownloadMC.
 */
using System.Collections.Generic;
using Cimetrix.CimControlFramework.Configuration;

namespace TALTALOR.Common.Equipment
{
    /// <summary>
    /// Stage axes. Y, Rz, X, Z and ALL come first so that ToString() gives those names (the
    /// configuration's branch names); the other names are the spellings of the three stage
    /// models for the same axes.
    /// </summary>
    public enum Axis
    {
        Y = 0,
        Rz = 1,
        X = 2,
        Z = 3,
        /// <summary>
        /// ALL is 4, one past the last entry of WaferStageStatus.AxisSt, so it cannot index that
        /// array.
        /// </summary>
        ALL = 4,
        AxisY = Y,
        AxisRz = Rz,
        AxisX = X,
        AxisZ = Z,
        ACSC_INDEXER = Y,
        ACSC_YRTATION = Rz,
        ACSC_XAXIS = X,
        ACSC_ZAXIS = Z,
    }

    /// <summary>
    /// Light tower signals. The value is the output bit number in DIGITAL_OUTPUT2. Each stage
    /// model names its own outputs, so values repeat across the three groups.
    /// </summary>
    public enum LightTowerSignal
    {
        // Light tower driver (S1M1)
        redsignal = 0,
        yellowsignal = 1,
        greensignal = 2,
        bluesignlamp = 3,
        buluebuzzer1 = 4,
        bluebuzzer2 = 5,
        redsignalFlash = 6,
        yellowsignalFlash = 7,
        greensignalFlash = 8,
        bluesignlampFlash = 9,
        plcService = 10,

        // FD wafer stage
        UserCommand_Red = 0,
        UserCommand_Yellow = 1,
        UserCommand_Green = 2,
        UserCommand_Orange = 3,
        UserCommand_Blue = 4,
        UserCommand_Chamber = 5,
        UserCommand_FlashRed = 6,
        UserCommand_FlashYellow = 7,
        UserCommand_FlashGreen = 8,
        UserCommand_FlashOrange = 9,
        Panel_ChamberDoorLock = 10,

        // S1M2 wafer stage: StateYellow is the lowest and InZero the highest
        StateYellow = 0,
        StateOrange = 1,
        StateBlue = 2,
        StateRed = 3,
        /// <summary>
        /// StateGeen (4) and StateGreen (5) are different bits; the example host sets StateGreen.
        /// </summary>
        StateGeen = 4,
        StateGreen = 5,
        AlarmYellow = 6,
        BarCode = 7,
        DetectFace = 8,
        Buzzer = 9,
        InZero = 10,
    }

    public enum SignalStatus
    {
        /// <summary>
        /// High, and so On, is 0, so a default SignalStatus reads as On.
        /// </summary>
        High = 0,
        Low = 1,
        Flash = 2,
        On = High,
        Off = Low,
        Blink = Flash,
    }

    /// <summary>Bits of digital input board 1.</summary>
    public enum Sensor
    {
        /// <summary>
        /// Unlike the bit numbers in LightTowerSignal and DOutputP0Bit, these values are masks:
        /// LeftDoor 0x10 is bit 4, so they are tested with &amp;.
        /// </summary>
        LeftExhaustFan = 0x4,
        RightExhaustFan = 0x8,
        LeftDoor = 0x10,
        RightDoor = 0x20,
        Robot = 0x1000,
    }

    public enum InputDigitalBoard
    {
        D0Grip = 0,
        D1Fan = 1,
    }

    public enum OutputDigitalBoard
    {
        D0Vac = 0,
        D1 = 1,
    }

    /// <summary>Analog input channels of the regulators.</summary>
    public enum Regulator
    {
        FactoryVacuum = 1,
        FactoryPressure = 2,
    }

    /// <summary>Analog input channels read through A_IN.</summary>
    public enum InputRegulatorBoard
    {
        I16VacDischarge = 16,
    }

    /// <summary>Bits of digital output board 0.</summary>
    public enum DOutputP0Bit
    {
        /// <summary>
        /// These are bit numbers, not masks (12 is not a power of two); Gripper, bit 12,
        /// corresponds to mask 0x1000.
        /// </summary>
        StressMeasureOnValve = 8,
        StressMeasureOffValve = 9,
        Gripper = 12,
        Vent = 13,
        VacuumUp = 14,
    }

    public enum PositionStatus
    {
        /// <summary>
        /// The two states form a two-bit number with the first state as the high bit: ON_OFF is
        /// binary 10, OFF_ON binary 01.
        /// </summary>
        OFF_OFF = 0,
        OFF_ON = 1,
        ON_OFF = 2,
        ON_ON = 3,
    }

    public enum MoveMode
    {
        /// <summary>
        /// Numbered in declaration order from 0, so inserting a member renumbers every later one.
        /// </summary>
        MSS,
        UDV,
        Transport,
        Stress,
        StressDataRelease,
        StressHighSensitivity,
        StressHighProductivity,
        Common,
        Search_ZeroPos,
        Repeatability,
        Reset,
        SingleAxisAbsolute,
    }

    public enum WSVariableType
    {
        // FD
        Vacuum,
        Gripper,
        RzOffset,
        TargradForNotch,
        StressMeasureOff,
        StressMeasureOn,
        Bernoulli,
        Swapping,
        SwappingError,
        RzPosition,
        RzIndex,
        RzPositionBufferStart,
        OriAbort,
        FocusOnTheFlySw,
        BUFFER_STATUS,
        INSIDE_BUFFER_STATUS,
        LASER_HEAD_X,
        LASER_HEAD_Y,
        SERVER_SAMPLE_SIZE,
        SMALL_ANGLE_DETECTION,
        SMALL_ANGLE_POS,
        SMALL_ANGLE_POS_INDEX,
        SMALL_ANGLE_POS_COUNT,
        SMALL_ANGLE_POS_RAW_DATA,
        GOOD_NOTCH,
        NOTCH_ANGLE_ARRY,
        NOTCH_ANGLE_POS,
        // S1M2
        RobotStatus,
        PreAlignReady,
        PreAlignOffset,
        Focusparam,
        MFCError,
        AlignerError,
        IsSwapStandby,
        IsSwapping,
        IsSwapError,
        AsynRzArray,
        AsynRzIndex,
        AsynStartPosRz,
        AbortOrientation,
        IsEnableAutoFocus,
        BufferType,
        CmdType,
        Coordinate,
        Diameter,
        DistanceIndex,
        DynaStorageIndex,
        DynaStorageOrient,
        DynaStorageStat,
        DynaStorageType,
        FlatBottom,
        RecordPointIndex,
        RecordPositions,
        RecordStatisIndex,
    }

    public enum ExchangeStatus
    {
        // FD
        PrepareLoading,
        AutoLoading,
        AutoUnLoading,
        AutoUnLoadedInMechanism,
        PreUnLoadUnLoadedInMechanism,
        PreUnLoadUnLoadedInStage,
        // S1M2
        Prepare,
        WaferLoad,
        WaferUnload,
        WaferLoadId,
        WaferDeviceUnload,
        WaferDeviceLoad,
    }

    public enum OutReg
    {
        ACSC_LINEAR_STAGE_UNCLAMP,
        ACSC_RELEASE_GRIP,
        ACSC_Y_AXIS_BRK,
        ACSC_LASER_OFF,
    }

    /// <summary>Analog input registers; the value is the ANALOG_INPUT index.</summary>
    public enum InReg
    {
    }

    public class MotionParam
    {
        /// <summary>
        /// The example host fills Ax by casting each point's array index, so a point's values must
        /// follow Axis order.
        /// </summary>
        public Axis Ax { get; set; }
        public double Pos { get; set; }
    }

    public class AxisStatus
    {
        public bool Enable { get; set; }
        public double SetPosition { get; set; }
        public double ActualPosition { get; set; }
        public double Velocity { get; set; }
    }

    /// <summary>
    /// A new status starts with four default AxisStatus entries, so reading AxisSt[0] to [3] needs
    /// no null check; doubles start at 0 and flags at false.
    /// </summary>
    public class WaferStageStatus
    {
        /// <summary>One entry per axis, indexed Y, Rz, X, Z.</summary>
        public AxisStatus[] AxisSt { get; set; } = { new AxisStatus(), new AxisStatus(), new AxisStatus(), new AxisStatus() };
        public bool WaferOnStage { get; set; }
        public bool LeftFan { get; set; }
        public bool RightFan { get; set; }
        public bool LeftDoorOpen { get; set; }
        public bool RightDoorOpen { get; set; }
        public bool RobotExist { get; set; }
        public bool PCWLeak { get; set; }
        public bool GripperClose { get; set; }
        public bool WaferLoadPosExist { get; set; }
        public bool WaferUnLoadPosExist { get; set; }
        public double ChuckVacuum { get; set; }
        public double FactoryVacuum { get; set; }
        public double FactoryPressure { get; set; }
    }

    /// <summary>Travel range of one axis.</summary>
    public class Range
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }

    public interface LightTowerInterface
    {
        void ConnectServer(string connectstr);
        void DisconnectServer();
        void TurnSignalOn(LightTowerSignal signl);
        void TurnSignalOff(LightTowerSignal signl);
        /// <summary>
        /// Two ChangeSignal overloads: bool for plain on and off, SignalStatus where Flash is also
        /// possible; the example uses the bool one.
        /// </summary>
        void ChangeSignal(LightTowerSignal signl, bool state);
        void ChangeSignal(LightTowerSignal signl, SignalStatus state);
        void ClearAllStatus();
        void WriteOutput(byte id, byte BitId, bool value);
    }

    /// <summary>
    /// The example host uses this order: ConnectServer, DownloadMC for models that do not load it
    /// in Initialize, Initialize, AxisEnable for each axis, Move2Point, GetStatus,
    /// LightTowerChangeSignal, Terminate, DisconnectServer.
    /// </summary>
    public interface WaferStageDriverInterface
    {
        void ConnectServer(string connectstr);
        void DisconnectServer();
        void DownloadMC(Branch mcBranch);
        void SetMoveMode(MoveMode mode);
        void Initialize();
        void Terminate();
        WaferStageStatus GetStatus();
        WaferStageStatus GetSafeStatus();
        WaferStageStatus GetWaferStatusWithoutMove();
        WaferStageStatus GetWaferExchangeStatus(ExchangeStatus status);
        void Move2Point(List<MotionParam> param);
        void AxisMovePosition(Axis ax, double position);
        void AxisMoveRelative(Axis ax, double distance);
        void AxisHome(Axis ax);
        void AxisEnable(Axis ax);
        void AxisDisable(Axis ax);
        void AxisSetVelocity(Axis ax, double velocity);
        double AxisGetVelocity(Axis ax);
        double AxisReferencePosition(Axis ax);
        double AxisFeedBackPosition(Axis ax);
        double ReadInput(byte id);
        /// <summary>
        /// This overload returns nothing, unlike ReadInput(byte), which returns a double.
        /// </summary>
        void ReadInput(InReg id);
        int ReadDigitalInput(byte id);
        int ReadDigitalInput(byte id, byte bitID);
        void WriteOutput(byte id, byte bitid, bool value);
        /// <summary>
        /// The value comes back as object; the caller casts it to the type of the variable read.
        /// </summary>
        object ReadVariable(WSVariableType variableType, int startIndex, int endIndex, int bufferID);
        void WriteVariable(WSVariableType variableType, object variableValue, int startIndex, int endIndex, int bufferID);
        void EnableFocusOnTheFly();
        void DisableFocusOnTheFly();
        double OrientationAndStress(string label);
        void EdgeAcq();
        void ExecuteBuffer(int bufferNo, int waitMillSeconds, bool wait = true, string label = null);
        void StopBuffer(int bufferNo);
        /// <summary>
        /// rzIndex, rzArray and fsArray are ref, so the driver can assign new values or lists that
        /// the caller then sees.
        /// </summary>
        void StressMeasure(List<MotionParam> motionParams, double startPos, double interval, double lastPoint, ref int rzIndex, ref List<double> rzArray, ref List<double> fsArray);
        void CalcStartPositionOffSet(double rVel, double rzVel, ref double R, ref double Rz);
        void JogRz(Axis ax, double velocity);
        void JogZ(Axis ax, double velocity, double Destination);
        void StopAxisMove(Axis ax);
        void LightTowerChangeSignal(LightTowerSignal signal, SignalStatus state);
        void LightTowerClearAlarm();
    }
}
