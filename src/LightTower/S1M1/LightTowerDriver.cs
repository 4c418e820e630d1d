/*
 * Drives a signal tower through an ACS SPiiPlus controller. Each LightTowerSignal value is cast to
 * a bit position in the controller variable DIGITAL_OUTPUT2. Every write reads that variable,
 * changes one bit and writes the whole value back. ConnectServer must open the TCP channel before
 * any write can reach the controller. The bool overload of ChangeSignal adds alarm behaviour,
 * coupling red and yellow to buzzers and to green and remembering silence requests in private
 * flags. The SignalStatus overload and TurnSignalOn/Off set bits directly and neither read nor
 * update those flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ACS.SPiiPlusNET;
using TALTALOR.Common.Equipment;
using TALTALOR.Common.Logging;

namespace TALTALOR.Peripheral.Norlerio.LightTower.S1M1
{
    /// <summary>
    /// Hardware implementation of LightTowerInterface; LightTowerDriverSim implements the same
    /// interface with empty methods.
    /// </summary>
    public class LightTowerDriver : LightTowerInterface
    {
        /// <summary>
        /// Created in the constructor and opened by ConnectServer; every register read and write in
        /// this class goes through it.
        /// </summary>
        private Api mChannel;
        private string mSource = "LightTowerDriver";
        /// <summary>
        /// Alarm state as last set by the bool ChangeSignal and reset by ClearAllStatus. The yellow
        /// case reads mIsRed and the red case reads mIsYellow, so green comes back only when both
        /// are clear.
        /// </summary>
        private bool mIsGreen = false;
        private bool mIsRed = false;
        private bool mIsYellow = false;
        /// <summary>
        /// Set when a caller silences a buzzer by passing false to the bool ChangeSignal. While
        /// set, red changes leave buzzer1 alone and yellow changes leave buzzer2 alone.
        /// ClearAllStatus does not reset these flags.
        /// </summary>
        private bool mBuzzer1Silence = false;
        private bool mBuzzer2Silence = false;

        /// <summary>
        /// Serializes ChangeSignal and ClearAllStatus calls so that the alarm flags and the
        /// register's read-modify-write steps stay consistent with each other.
        /// </summary>
        private object mLock = new object();

        public LightTowerDriver()
        {
            mChannel = new Api();
        }

        public void ConnectServer(string connectstr)
        {
            Log.WriteIfEnabled(LogCategory.Func, mSource, "Connect --->>>");

            // The port is fixed here; only the address comes from the caller.
            int port = 701;

            mChannel.OpenCommEthernetTCP(connectstr, port);
            Log.WriteIfEnabled(LogCategory.Func, mSource, "Connect ---<<<");
        }

        public void DisconnectServer()
        {
            Log.WriteIfEnabled(LogCategory.Func, mSource, "Disconnect --->>>");
            mChannel.CloseComm();
            Log.WriteIfEnabled(LogCategory.Func, mSource, "Disconnect ---<<<");
        }

        /// <summary>
        /// 打开信号灯
        /// </summary>
        /// <param name="signl">信号灯类型，包括蜂鸣器，红灯等</param>
        public void TurnSignalOn(LightTowerSignal signl)
        {
            // Red, yellow and buzzer1 go through WriteDigital and the rest through WriteTower, but
            // both end in the same TurnLightTowerState call. Flash bits and any other value fall
            // to default and are ignored. The alarm flags are neither read nor changed.
            switch (signl)
            {
                case LightTowerSignal.redsignal:
                    WriteDigital(signl, true);
                    break;
                case LightTowerSignal.yellowsignal:
                    WriteDigital(signl, true);
                    break;
                case LightTowerSignal.buluebuzzer1:
                    WriteDigital(signl, true);
                    break;
                case LightTowerSignal.greensignal:
                    WriteTower(signl, true);
                    break;
                case LightTowerSignal.bluesignlamp:
                    WriteTower(signl, true);
                    break;
                case LightTowerSignal.bluebuzzer2:
                    WriteTower(signl, true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 关闭信号灯
        /// </summary>
        /// <param name="signl">信号灯类型，包括蜂鸣器，红灯等</param>
        public void TurnSignalOff(LightTowerSignal signl)
        {
            // Same mapping as TurnSignalOn, writing false. Flash bits are not cleared here, and
            // the alarm flags stay as they were.
            switch (signl)
            {
                case LightTowerSignal.redsignal:
                    WriteDigital(signl, false);
                    break;
                case LightTowerSignal.yellowsignal:
                    WriteDigital(signl, false);
                    break;
                case LightTowerSignal.buluebuzzer1:
                    WriteDigital(signl, false);
                    break;
                case LightTowerSignal.greensignal:
                    WriteTower(signl, false);
                    break;
                case LightTowerSignal.bluesignlamp:
                    WriteTower(signl, false);
                    break;
                case LightTowerSignal.bluebuzzer2:
                    WriteTower(signl, false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Alarm-aware control. Red and yellow sound their buzzer and push green off, buzzer
        /// signals act as silence switches, and green may be turned on only while no alarm is
        /// active.
        /// </summary>
        public void ChangeSignal(LightTowerSignal signl, bool state)
        {
            lock (mLock)
            {
                switch (signl)
                {
                    case LightTowerSignal.redsignal:
                        // Buzzer1 follows red unless it is silenced, but it is not turned on when
                        // an alarm is already active. Example: with yellow on, red true gives
                        // (true || false) && true, so the call is skipped; with both off, it
                        // sounds. Red false always passes this test unless silenced.
                        if (!mBuzzer1Silence && !((mIsRed || mIsYellow) && state))
                            TurnLightTowerState(LightTowerSignal.buluebuzzer1, state);

                        // Recorded before the green decision because the yellow case reads it to
                        // decide whether clearing yellow may restore green.
                        mIsRed = state;
                        TurnLightTowerState(LightTowerSignal.redsignal, state);
                        // Red on forces green off. Red off restores green only if yellow is also
                        // off.
                        if (state)
                        {
                            TurnLightTowerState(LightTowerSignal.greensignal, false);
                            mIsGreen = false;
                        }
                        else
                        {
                            if (!mIsYellow)
                            {
                                TurnLightTowerState(LightTowerSignal.greensignal, true);
                                mIsGreen = true;
                            }
                        }
                        break;
                    case LightTowerSignal.yellowsignal:
                        // Same rule as red, pairing yellow with buzzer2 and checking mIsRed before
                        // restoring green.
                        if (!mBuzzer2Silence && !((mIsRed || mIsYellow) && state))
                            TurnLightTowerState(LightTowerSignal.bluebuzzer2, state);

                        mIsYellow = state;
                        TurnLightTowerState(LightTowerSignal.yellowsignal, state);

                        if (state)
                        {
                            TurnLightTowerState(LightTowerSignal.greensignal, false);
                            mIsGreen = false;
                        }
                        else
                        {
                            if (!mIsRed)
                            {
                                TurnLightTowerState(LightTowerSignal.greensignal, true);
                                mIsGreen = true;
                            }
                        }
                        break;
                    case LightTowerSignal.greensignal:
                        // Only turns green on, and only with no alarm active. A false state does
                        // nothing here, and mIsGreen is not updated.
                        if (state && !mIsRed && !mIsYellow)
                            TurnLightTowerState(LightTowerSignal.greensignal, true);
                        break;
                    case LightTowerSignal.bluesignlamp:
                        TurnLightTowerState(LightTowerSignal.bluesignlamp, state);
                        break;
                    case LightTowerSignal.buluebuzzer1:
                        // False silences the buzzer and turns it off at once. True lifts the
                        // silence and re-sounds it only while red is active.
                        mBuzzer1Silence = !state;
                        if (!state)
                            TurnLightTowerState(LightTowerSignal.buluebuzzer1, false);
                        else
                        {
                            if (mIsRed)
                                TurnLightTowerState(LightTowerSignal.buluebuzzer1, true);
                        }
                        break;
                    case LightTowerSignal.bluebuzzer2:
                        // Same silence rule as buzzer1, tied to yellow instead of red.
                        mBuzzer2Silence = !state;
                        if (!state)
                            TurnLightTowerState(LightTowerSignal.bluebuzzer2, false);
                        else
                        {
                            if (mIsYellow)
                                TurnLightTowerState(LightTowerSignal.bluebuzzer2, true);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 信号等控制
        /// </summary>
        public void ChangeSignal(LightTowerSignal signal, SignalStatus state)
        {
            // Direct bit control. It does not read or change mIsRed, mIsYellow or the silence
            // flags, so the bool overload keeps deciding from the flags it last set itself.
            lock (mLock)
            {
                switch (signal)
                {
                    case LightTowerSignal.redsignal:

                        if (state == SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.redsignal, true);
                        }
                        else if (state == SignalStatus.Low)
                        {
                            // Low clears both the steady and the flash bit, each with its own
                            // read-modify-write of the register.
                            TurnLightTowerState(LightTowerSignal.redsignal, false);
                            TurnLightTowerState(LightTowerSignal.redsignalFlash, false);
                        }
                        else if (state == SignalStatus.Flash)
                        {
                            // This only sets the flash bit. The steady red bit is left as it was,
                            // and a later Low clears both.
                            TurnLightTowerState(LightTowerSignal.redsignalFlash, true);
                        }
                        break;
                    case LightTowerSignal.yellowsignal:
                        if (state == SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.yellowsignal, true);
                        }
                        else if (state == SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.yellowsignal, false);
                            TurnLightTowerState(LightTowerSignal.yellowsignalFlash, false);
                        }
                        else if (state == SignalStatus.Flash)
                        {
                            TurnLightTowerState(LightTowerSignal.yellowsignalFlash, true);
                        }
                        break;
                    case LightTowerSignal.greensignal:
                        if (state == SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.greensignal, true);
                        }
                        else if (state == SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.greensignal, false);
                            TurnLightTowerState(LightTowerSignal.greensignalFlash, false);
                        }
                        else if (state == SignalStatus.Flash)
                        {
                            TurnLightTowerState(LightTowerSignal.greensignalFlash, true);
                        }
                        break;
                    case LightTowerSignal.bluesignlamp:
                        if (state == SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.bluesignlamp, true);
                        }
                        else if (state == SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.bluesignlamp, false);
                            TurnLightTowerState(LightTowerSignal.bluesignlampFlash, false);
                        }
                        else if (state == SignalStatus.Flash)
                        {
                            TurnLightTowerState(LightTowerSignal.bluesignlampFlash, true);
                        }
                        break;
                    // Buzzers have no flash bit, so Flash changes nothing for them. Any status
                    // other than High, Low or Flash also does nothing for any signal.
                    case LightTowerSignal.buluebuzzer1:
                        if (state == SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.buluebuzzer1, true);
                        }
                        else if (state == SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.buluebuzzer1, false);
                        }
                        else if (state == SignalStatus.Flash)
                        {
                            //no flash bluebuzzer1
                        }
                        break;
                    case LightTowerSignal.bluebuzzer2:
                        if (state == SignalStatus.High)
                        {
                            TurnLightTowerState(LightTowerSignal.bluebuzzer2, true);
                        }
                        else if (state == SignalStatus.Low)
                        {
                            TurnLightTowerState(LightTowerSignal.bluebuzzer2, false);
                        }
                        else if (state == SignalStatus.Flash)
                        {
                            //no flash bluebuzzer2
                        }
                        break;
                    default:
                        break;
                }
            }
            return;
        }

        private void TurnLightTowerState(LightTowerSignal signal, bool state)
        {
            // plcService is never written. For every other signal, its numeric enum value, cast to
            // byte, is the bit index in DIGITAL_OUTPUT2.
            if (signal != LightTowerSignal.plcService)
                WriteOutput(1, (byte)signal, state);
        }

        /// <summary>
        /// The id argument appears only in the log; the target is always DIGITAL_OUTPUT2.
        /// </summary>
        public void WriteOutput(byte id, byte BitId, bool value)
        {
            int[] outBits = new int[1];
            BitArray bits = new BitArray(32);
            try
            {
                Log.WriteIfEnabled(LogCategory.Func, mSource, "WriteOutput --->>> (OutReg id:{0} Bit-id:{1})",
                            id.ToString(),
                            BitId.ToString());
                // The cast requires the value to come back as a boxed int. Any other type raises
                // InvalidCastException, which is caught and logged below.
                object data = mChannel.ReadVariable("DIGITAL_OUTPUT2", ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
                int valueInt = (int)data;
                int[] Value = new[] { valueInt };
                // In a BitArray built from an int array, bit 0 is the least significant bit.
                // Example: 0x0005 with BitId 1 set true becomes 0x0007; with BitId 0 set false it
                // becomes 0x0004.
                bits = new BitArray(Value);
                // A BitId of 32 or more throws ArgumentOutOfRangeException, which the general
                // catch logs.
                bits.Set(BitId, value);
                bits.CopyTo(outBits, 0);
                // All 32 bits are written back, so this write must not interleave with another
                // write of the same variable. The lock orders callers of ChangeSignal and
                // ClearAllStatus.
                mChannel.WriteVariable(outBits[0], "DIGITAL_OUTPUT2", ProgramBuffer.ACSC_NONE, -1, -1, -1, -1);
                Log.WriteIfEnabled(LogCategory.PerDiag, "WaferStage", "Write Scalar:{0:x4}", outBits[0]);
                Log.WriteIfEnabled(LogCategory.Func, mSource, "WriteOutput ---<<<");
            }
            catch (ACSException ae)
            {
                // Errors are logged under the WaferStage source rather than mSource and are not
                // rethrown, so callers cannot tell that a bit was left unchanged.
                Log.WriteIfEnabled(LogCategory.Error, "WaferStage", "WriteOutput error ACS : " + ae.Message);
            }
            catch (Exception e)
            {
                Log.WriteIfEnabled(LogCategory.Error, "WaferStage", "WriteOutput error : " + e.Message);
            }
        }

        /// <summary>
        /// Has the same effect as WriteTower; only the log text differs.
        /// </summary>
        public void WriteDigital(LightTowerSignal signl, bool value)
        {
            Log.WriteIfEnabled(LogCategory.Func, mSource, "WriteDigital --->>> (signl:{0})", signl);
            TurnLightTowerState(signl, value);
            Log.WriteIfEnabled(LogCategory.Func, mSource, "WriteDigital ---<<< ");
        }

        public void WriteTower(LightTowerSignal signl, bool value)
        {
            Log.WriteIfEnabled(LogCategory.Func, mSource, "WriteTower --->>> (signl:{0})", signl);
            TurnLightTowerState(signl, value);
            Log.WriteIfEnabled(LogCategory.Func, mSource, "WriteTower ---<<< ");
        }

        /// <summary>
        /// Clears every defined signal value from 0 to 31, including Flash bits, and ends the
        /// alarms. Values outside that range are not touched.
        /// </summary>
        public void ClearAllStatus()
        {
            lock (mLock)
            {
                // Bits 0 to 31 are the width of the register. Each defined value costs its own
                // controller read and write, and plcService is skipped by TurnLightTowerState.
                for (int i = 0; i <= 31; i++)
                {
                    if (Enum.IsDefined(typeof(LightTowerSignal), i))
                    {
                        TurnLightTowerState((LightTowerSignal)i, false);
                    }
                }
                // The silence flags are left as they were, so a silenced buzzer stays silent for
                // the next alarm until it is re-enabled.
                mIsGreen = false;
                mIsRed = false;
                mIsYellow = false;
            }
        }
    }
}
