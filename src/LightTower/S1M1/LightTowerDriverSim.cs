/*
 * Implements LightTowerInterface with empty methods that keep no state and never touch a
 * controller, so callers can run without hardware.
 */
using TALTALOR.Common.Equipment;

namespace TALTALOR.Peripheral.Norlerio.LightTower.S1M1
{
    public class LightTowerDriverSim : LightTowerInterface
    {
        public void ConnectServer(string connectstr)
        {
        }

        public void DisconnectServer()
        {
        }

        public void TurnSignalOn(LightTowerSignal signl)
        {
        }

        public void TurnSignalOff(LightTowerSignal signl)
        {
        }

        public void ChangeSignal(LightTowerSignal signl, bool state)
        {
        }

        public void WriteOutput(byte id, byte BitId, bool value)
        {
        }

        /// <summary>
        /// ClearAllStatus and the SignalStatus overload are implemented explicitly, so they can be
        /// called only through a LightTowerInterface reference.
        /// </summary>
        void LightTowerInterface.ClearAllStatus()
        {
        }

        void LightTowerInterface.ChangeSignal(LightTowerSignal signl, SignalStatus state)
        {
        }
    }
}
