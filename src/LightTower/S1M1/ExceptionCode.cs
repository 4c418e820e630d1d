using TALTALOR.Common.Exceptions;

namespace TALTALOR.Peripheral.Norlerio.LightTower.S1M1
{
    public class ExceptionCode
    {
        //异常编号起始值
        public const int BASE_CODE_LT = 17000;

        /// <summary>
        /// 开灯关灯异常
        /// </summary>
        public const int ERROR_TurnONOffError = BASE_CODE_LT + 1;

        /// <summary>
        /// 连接异常
        /// </summary>
        public const int ERROR_ConnectError = BASE_CODE_LT + 2;

        /// <summary>
        /// 断开异常
        /// </summary>
        public const int ERROR_DisconnectError = BASE_CODE_LT + 3;

        /// <summary>
        /// 报警状态设置异常
        /// </summary>
        public const int ERROR_AlarmSetError = BASE_CODE_LT + 4;

        /// <summary>
        /// 清除状态错误
        /// </summary>
        public const int ERROR_ClearAllStatusError = BASE_CODE_LT + 5;

    }
}
