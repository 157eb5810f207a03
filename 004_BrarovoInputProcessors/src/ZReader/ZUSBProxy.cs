using System.Runtime.InteropServices;

namespace Brarovo.Input.Processors.ZReader
{
    // Типы контроллеров
    public enum ZR_RD_TYPE
    {
        /// <summary>
        /// These values pass unchanged across the native boundary, so the numbers must not be
        /// changed or reordered.
        /// </summary>
        ZR_RD_UNDEF     = 0,
        ZR_RD_Z2U       = 1,
        ZR_RD_M3A       = 2,
        ZR_RD_Z2M       = 3,
        ZR_RD_M3N       = 4,
        ZR_RD_CPZ2MF    = 5,
        ZR_RD_Z2EHR     = 6,
        ZR_RD_Z2BASE    = 7,
        /// <summary>
        /// The highest defined type is 8; a native value outside this list still converts to the
        /// enum without error.
        /// </summary>
        ZR_RD_M5        = 8,
    }

    // Типы карт    
    public enum ZR_CARD_TYPE
    {
        /// <summary>
        /// Card type codes as reported by the native library; the explicit numbers must match it.
        /// </summary>
        ZR_CD_UNDEF     = 0,
        ZR_CD_EM        = 1,
        ZR_CD_HID       = 2,
        ZR_CD_IC        = 3,
        ZR_CD_UL        = 4,
        ZR_CD_1K        = 5,
        ZR_CD_4K        = 6,
        ZR_CD_DF        = 7,
        ZR_CD_PX        = 8,
        ZR_CD_COD433F   = 9,
        ZR_CD_COD433    = 10, 
        ZR_CD_DALLAS    = 11,
        ZR_CD_CAME433   = 12,
        ZR_CD_PLUS      = 13,
        ZR_CD_PLUS1K    = 14,
        ZR_CD_PLUS2K    = 15,
        ZR_CD_PLUS4K    = 16,
        ZR_CD_MINI      = 17
    }
    // Информация о карте
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZR_CARD_INFO
    {
        // Тип карты
        public ZR_CARD_TYPE nType;
        // Номер карты (для MIFARE с UID двойной длины)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] nNum;
    }
    // Типы последовательных портов
    public enum  ZP_PORT_TYPE
    {
        /// <summary>
        /// Selects how pName in ZP_PORT_ADDR is read: as a COM port name or as an IP address.
        /// </summary>
        ZP_PORT_UNDEF = 0,
        ZP_PORT_COM   = 1,
        ZP_PORT_FT    = 2,
        ZP_PORT_IP    = 3,
        ZP_PORT_SIM   = 4
    }
    // Адрес виртуального порта
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ZP_PORT_ADDR
    {
        // тип
        public ZP_PORT_TYPE nType;
        // имя (COM<номер> или IP)
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pName;
    };
    // Информация девайсовености                                      
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ZP_DEVICE_INFO
    {
        /// <summary>
        /// Four 32-bit fields with Pack 1 give a 16-byte layout; field order and types must match
        /// the native structure.
        /// </summary>
        public uint nTypeId;

        public uint nModel;

        public uint nSn;

        public uint nVersion;
    };
    // Пользовательские уведомления
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool ZP_NOTIFYPROC(uint nMsg, System.IntPtr nMsgParam, System.IntPtr pUserData);

    // Управляющая структура уведомления пользователя
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ZP_NOTIFY_SETTINGS
    {
        // Маска событий
        public uint nNMask;

        // Ф-я пользователя
        public ZP_NOTIFYPROC pfnCallback;

        // Контекст - пользовательские данные
        public System.IntPtr pUserData;

        // Типы искомых устройств в системе - побитовое "или" из ZP_DEVICE_TYPE
        public uint nSDevTypes;

        // Типы искомых устройств в IP-сети - побитовое "или" из ZP_DEVICE_TYPE
        public uint nIpDevTypes;

        // Дескриптор сервиса/демона (только для Linux)
        public System.IntPtr hSvcStatus;

        // Период сканирования системных устройств, мсек
        public uint nCheckUsbPeriod;

        // Период сканирования IP-сети, мсек
        public uint nCheckIpPeriod;
    };
    // Callback-функция устройства чтения карт
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate bool ZR_ENUMRDSPROC([In, MarshalAs(UnmanagedType.LPStruct)]ZR_RD_INFO pInfo, ref ZP_PORT_INFO pPort, System.IntPtr pUserData);

    // Информация о считывателе
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ZR_RD_INFO
    {
        // Тип считывателя
        public ZR_RD_TYPE nType;
        // Серийный номер
        public uint nSn;
    }

    // Порт, на котором найден считыватель
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct ZP_PORT_INFO
    {
        // тип
        public ZP_PORT_TYPE nType;
        // имя порта
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szName;
    }

    // Вызовы библиотеки считывателя; каждый возвращает HRESULT
    public static class ZUSBProxy
    {
        public const int S_OK = 0;

        private const string LibraryName = "ZReader.dll";

        // Перечисляет считыватели, вызывая pEnumProc для каждого, пока тот возвращает true
        [DllImport(LibraryName)]
        public static extern int ZR_EnumReaders(ZR_ENUMRDSPROC pEnumProc, System.IntPtr pUserData);

        [DllImport(LibraryName, CharSet = CharSet.Unicode)]
        public static extern int ZR_Rd_Open(out System.IntPtr phReader, ref ZP_PORT_ADDR pAddr);

        [DllImport(LibraryName)]
        public static extern int ZR_Rd_Close(System.IntPtr hReader);

        // S_OK и номер карты в pInfo, если карта лежит на считывателе; S_FALSE, если карты нет
        [DllImport(LibraryName)]
        public static extern int ZR_Rd_FindCard(System.IntPtr hReader, ref ZR_CARD_INFO pInfo);
    }
}
