// Stand-in for ACS.SPiiPlusNET, the motion controller's .NET library, which no package registry
// serves. It is a plain simulated controller, one per process and shared by every Api: opening a
// connection reaches it at any IP address (no network traffic), motion ends at once and
// controller programs are kept as text but not interpreted. Only the members the drivers call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace ACS.SPiiPlusNET
{
    public enum Axis
    {
        ACSC_NONE = -1,
        ACSC_AXIS_0 = 0,
        ACSC_AXIS_1 = 1,
        ACSC_AXIS_2 = 2,
        ACSC_AXIS_3 = 3,
        ACSC_AXIS_4 = 4,
        ACSC_AXIS_5 = 5,
    }

    public enum ProgramBuffer
    {
        ACSC_NONE = -1,
        ACSC_BUFFER_0 = 0,
        ACSC_BUFFER_1 = 1,
        ACSC_BUFFER_2 = 2,
        ACSC_BUFFER_3 = 3,
        ACSC_BUFFER_4 = 4,
        ACSC_BUFFER_5 = 5,
        ACSC_BUFFER_6 = 6,
        ACSC_BUFFER_7 = 7,
        ACSC_BUFFER_8 = 8,
        ACSC_BUFFER_9 = 9,
        ACSC_BUFFER_10 = 10,
        ACSC_BUFFER_11 = 11,
        ACSC_BUFFER_12 = 12,
        ACSC_BUFFER_13 = 13,
        ACSC_BUFFER_14 = 14,
        ACSC_BUFFER_15 = 15,
    }

    [Flags]
    public enum MotionFlags
    {
        ACSC_NONE = 0,
        ACSC_AMF_WAIT = 1,
        ACSC_AMF_RELATIVE = 2,
        ACSC_AMF_VELOCITY = 4,
        ACSC_AMF_ENDVELOCITY = 8,
    }

    [Flags]
    public enum MotorStates
    {
        ACSC_MST_ENABLE = 1,
    }

    [Flags]
    public enum ProgramStates
    {
        ACSC_PST_RUN = 2,
    }

    [Flags]
    public enum AxisStates
    {
        ACSC_AST_MOVE = 0x20,
    }

    public class ACSException : Exception
    {
        public ACSException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public class Api
    {
        private const int ErrorNotConnected = 1;
        private const int ErrorTimeout = 2;
        private const int ErrorBadArgument = 3;
        private const int AxisCount = 6;

        private static readonly Controller Shared = new Controller();
        private bool mOpen;

        /// <summary>
        /// The port is ignored; the real library connects to it.
        /// </summary>
        public void OpenCommEthernetTCP(string address, int port)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip))
                throw new ACSException(ErrorBadArgument, "Invalid controller address " + address);
            mOpen = true;
        }

        public void CloseComm()
        {
            Check();
            mOpen = false;
        }

        /// <summary>
        /// nBuf, from2 and to2 are ignored, so buffer-local and two-dimensional reads are not
        /// possible; an unknown name gives 0 where the real library reports an error.
        /// </summary>
        public object ReadVariable(string variable, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            lock (Check())
            {
                object value;
                if (!Shared.Variables.TryGetValue(variable, out value))
                    value = 0;
                Array array = value as Array;
                if (array == null)
                    return value;
                if (from1 < 0)
                    return array.Clone();
                if (to1 < from1)
                    to1 = from1;
                CheckRange(array, to1);
                if (from1 == to1)
                    return array.GetValue(from1);
                Array part = Array.CreateInstance(array.GetType().GetElementType(), to1 - from1 + 1);
                Array.Copy(array, from1, part, 0, part.Length);
                return part;
            }
        }

        /// <summary>
        /// Writing an unknown name creates it here; the real controller refuses variables that were
        /// not declared.
        /// </summary>
        public void WriteVariable(object value, string variable, ProgramBuffer nBuf = ProgramBuffer.ACSC_NONE, int from1 = -1, int to1 = -1, int from2 = -1, int to2 = -1)
        {
            lock (Check())
            {
                object current;
                Shared.Variables.TryGetValue(variable, out current);
                Array target = current as Array;
                Array source = value as Array;
                if (from1 < 0)
                {
                    // A variable keeps its size, so an array shorter than it fills its first elements.
                    if (target != null && source != null && source.Length <= target.Length)
                        Fill(target, 0, source.Length - 1, value);
                    else
                        Shared.Variables[variable] = source != null ? source.Clone() : value;
                    return;
                }
                if (to1 < from1)
                    to1 = from1;
                if (target == null && current != null)
                {
                    Shared.Variables[variable] = source != null ? source.GetValue(0) : value;
                    return;
                }
                if (target == null)
                {
                    Type type = source != null ? source.GetType().GetElementType() : value.GetType();
                    target = Array.CreateInstance(type, to1 + 1);
                    Shared.Variables[variable] = target;
                }
                CheckRange(target, to1);
                Fill(target, from1, to1, value);
            }
        }

        public void Enable(Axis axis)
        {
            lock (Check())
                Shared.Enabled[Index(axis)] = true;
        }

        public void Disable(Axis axis)
        {
            lock (Check())
            {
                Shared.Enabled[Index(axis)] = false;
                Shared.Moving[Index(axis)] = false;
            }
        }

        public void DisableAll()
        {
            lock (Check())
            {
                for (int i = 0; i < AxisCount; i++)
                {
                    Shared.Enabled[i] = false;
                    Shared.Moving[i] = false;
                }
            }
        }

        // The simulated controller latches no faults, so there is none to clear.
        public void FaultClear(Axis axis)
        {
            lock (Check())
                Index(axis);
        }

        public MotorStates GetMotorState(Axis axis)
        {
            lock (Check())
                return Shared.Enabled[Index(axis)] ? MotorStates.ACSC_MST_ENABLE : 0;
        }

        /// <summary>
        /// Checks the state once and throws at once; the real call waits up to timeout for the
        /// motor to reach it.
        /// </summary>
        public void WaitMotorEnabled(Axis axis, int state, int timeout)
        {
            lock (Check())
            {
                if (Shared.Enabled[Index(axis)] != (state == 1))
                    throw new ACSException(ErrorTimeout, string.Format("Motor of axis {0} did not reach state {1} in {2} ms", axis, state, timeout));
            }
        }

        public AxisStates GetAxisState(Axis axis)
        {
            lock (Check())
                return Shared.Moving[Index(axis)] ? AxisStates.ACSC_AST_MOVE : 0;
        }

        public void ToPoint(MotionFlags flags, Axis axis, double point)
        {
            lock (Check())
                Move(flags, axis, point);
        }

        public void ToPointAsync(MotionFlags flags, Axis axis, double point)
        {
            ToPoint(flags, axis, point);
        }

        public void ToPointMAsync(MotionFlags flags, Axis[] axes, double[] points)
        {
            lock (Check())
            {
                for (int i = 0; i < axes.Length && axes[i] != Axis.ACSC_NONE; i++)
                    Move(flags, axes[i], points[i]);
            }
        }

        public void ExtToPoint(MotionFlags flags, Axis axis, double point, double velocity, double endVelocity)
        {
            ToPoint(flags, axis, point);
        }

        /// <summary>Starts the moves that were given with ACSC_AMF_WAIT.</summary>
        public void GoM(Axis[] axes)
        {
            lock (Check())
            {
                foreach (int i in axes.TakeWhile(a => a != Axis.ACSC_NONE).Select(Index))
                {
                    if (Shared.Pending[i].HasValue)
                        Arrive(i, Shared.Pending[i].Value);
                }
            }
        }

        public void EndSequence(Axis axis)
        {
            lock (Check())
                Index(axis);
        }

        public void EndSequenceM(Axis[] axes)
        {
            lock (Check())
            {
                foreach (Axis axis in axes.TakeWhile(a => a != Axis.ACSC_NONE))
                    Index(axis);
            }
        }

        public void WaitMotionEnd(Axis axis, int timeout)
        {
            int i;
            lock (Check())
                i = Index(axis);
            for (int waited = 0; Shared.Moving[i]; waited += 10)
            {
                if (waited >= timeout)
                    throw new ACSException(ErrorTimeout, string.Format("Axis {0} still moving after {1} ms", axis, timeout));
                Thread.Sleep(10);
            }
        }

        public void Jog(MotionFlags flags, Axis axis, double velocity)
        {
            lock (Check())
                Shared.Moving[Index(axis)] = true;
        }

        public void Halt(Axis axis)
        {
            lock (Check())
                Shared.Moving[Index(axis)] = false;
        }

        public void KillAll()
        {
            lock (Check())
            {
                for (int i = 0; i < AxisCount; i++)
                {
                    Shared.Moving[i] = false;
                    Shared.Pending[i] = null;
                }
            }
        }

        public double GetFPosition(Axis axis)
        {
            lock (Check())
                return Shared.FPosition[Index(axis)];
        }

        /// <summary>Redefines the feedback position; the reference keeps its distance to it.</summary>
        public void SetFPosition(Axis axis, double position)
        {
            lock (Check())
            {
                int i = Index(axis);
                Shared.RPosition[i] += position - Shared.FPosition[i];
                Shared.FPosition[i] = position;
            }
        }

        public double GetRPosition(Axis axis)
        {
            lock (Check())
                return Shared.RPosition[Index(axis)];
        }

        public double GetVelocity(Axis axis)
        {
            lock (Check())
                return Convert.ToDouble(((Array)Shared.Variables["VEL"]).GetValue(Index(axis)));
        }

        public void SetVelocity(Axis axis, double velocity)
        {
            WriteVariable(velocity, "VEL", ProgramBuffer.ACSC_NONE, Index(axis), Index(axis));
        }

        public void AppendBuffer(ProgramBuffer buffer, string text)
        {
            lock (Check())
                Program(buffer).Add(text);
        }

        public void ClearBuffer(ProgramBuffer buffer, int fromLine, int toLine)
        {
            lock (Check())
            {
                List<string> lines = Program(buffer);
                int from = Math.Max(fromLine, 1) - 1;
                lines.RemoveRange(Math.Min(from, lines.Count), Math.Max(0, Math.Min(toLine, lines.Count) - from));
            }
        }

        /// <summary>The program is not interpreted, so it has ended when this returns.</summary>
        public void RunBuffer(ProgramBuffer buffer, string label = null)
        {
            lock (Check())
                Program(buffer);
        }

        /// <summary>
        /// Always returns 0, never ACSC_PST_RUN, where the real call reports the buffer's program
        /// state.
        /// </summary>
        public ProgramStates GetProgramState(ProgramBuffer buffer)
        {
            lock (Check())
                Program(buffer);
            return 0;
        }

        public void StopBuffer(ProgramBuffer buffer)
        {
            lock (Check())
                Program(buffer);
        }

        public void WaitProgramEnd(ProgramBuffer buffer, int timeout)
        {
            lock (Check())
                Program(buffer);
        }

        public void CloseLogFile()
        {
            Check();
        }

        public void CloseHistoryBuffer()
        {
            Check();
        }

        public void CloseMessageBuffer()
        {
            Check();
        }

        /// <summary>
        /// These PEG calls only check the axis and set up no position events, unlike the real
        /// library.
        /// </summary>
        public void StartPegNT(Axis axis)
        {
            lock (Check())
                Index(axis);
        }

        public void StopPegNT(Axis axis)
        {
            lock (Check())
                Index(axis);
        }

        public void PegIncNT(MotionFlags flags, Axis axis, double width, double firstPoint, double interval, double lastPoint, int tbNumber = -1, double tbPeriod = -1)
        {
            lock (Check())
                Index(axis);
        }

        public void WaitPegReadyNT(Axis axis, int timeout)
        {
            lock (Check())
                Index(axis);
        }

        private object Check()
        {
            if (!mOpen)
                throw new ACSException(ErrorNotConnected, "No connection to the controller");
            return Shared;
        }

        private static int Index(Axis axis)
        {
            if (axis < Axis.ACSC_AXIS_0 || (int)axis >= AxisCount)
                throw new ACSException(ErrorBadArgument, "Invalid axis " + (int)axis);
            return (int)axis;
        }

        private static void CheckRange(Array array, int index)
        {
            if (index >= array.Length)
                throw new ACSException(ErrorBadArgument, string.Format("Index {0} out of range of a variable of {1} elements", index, array.Length));
        }

        private static void Fill(Array target, int from, int to, object value)
        {
            Type type = target.GetType().GetElementType();
            Array source = value as Array;
            for (int k = from; k <= to; k++)
                target.SetValue(Convert.ChangeType(source != null ? source.GetValue(k - from) : value, type), k);
        }

        private static List<string> Program(ProgramBuffer buffer)
        {
            if (buffer < ProgramBuffer.ACSC_BUFFER_0 || !Enum.IsDefined(typeof(ProgramBuffer), buffer))
                throw new ACSException(ErrorBadArgument, "Invalid buffer " + (int)buffer);
            List<string> lines;
            if (!Shared.Programs.TryGetValue(buffer, out lines))
                Shared.Programs[buffer] = lines = new List<string>();
            return lines;
        }

        private static void Move(MotionFlags flags, Axis axis, double point)
        {
            int i = Index(axis);
            double target = (flags & MotionFlags.ACSC_AMF_RELATIVE) != 0 ? Shared.RPosition[i] + point : point;
            if ((flags & MotionFlags.ACSC_AMF_WAIT) != 0)
                Shared.Pending[i] = target;
            else
                Arrive(i, target);
        }

        private static void Arrive(int i, double target)
        {
            Shared.RPosition[i] = target;
            Shared.FPosition[i] = target;
            Shared.Pending[i] = null;
        }

        private class Controller
        {
            public readonly Dictionary<string, object> Variables = new Dictionary<string, object>();
            public readonly Dictionary<ProgramBuffer, List<string>> Programs = new Dictionary<ProgramBuffer, List<string>>();
            public readonly bool[] Enabled = new bool[AxisCount];
            public readonly bool[] Moving = new bool[AxisCount];
            public readonly double[] RPosition = new double[AxisCount];
            public readonly double[] FPosition = new double[AxisCount];
            public readonly double?[] Pending = new double?[AxisCount];

            public Controller()
            {
                // The controller's per-axis variables, one element per axis.
                foreach (string name in new[] { "VEL", "ACC", "DEC", "JERK", "KDEC", "SLPKP", "SLVKP", "SLVKI" })
                    Variables[name] = new double[AxisCount];
            }
        }
    }
}
