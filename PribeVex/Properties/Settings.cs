using System.Configuration;

namespace PribeVex.Properties
{
    /// <summary>
    /// DRAVEZA-NTMS.exe.config 의 applicationSettings. 도구 업데이트가 새 config 를 배포하면 FILE_SERIAL 도 함께 바뀐다.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// TMS 도구 자신(FILE_INDEX "01")의 6자리 Serial
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("000100")]
        public string FILE_SERIAL
        {
            get { return (string)this["FILE_SERIAL"]; }
        }

        /// <summary>
        /// DravezaSocket 이 접속하는 TMS 서버 주소
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string TMS_SERVER_IP
        {
            get { return (string)this["TMS_SERVER_IP"]; }
        }
    }
}
