using System.Linq;
using Ethics.HelperModules.CommonClass;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    public class SmsTests
    {
        static SMSApiConfig Config(string apiUrl = "")
        {
            return new SMSApiConfig
            {
                ApiName = "ShopPOS", ApiURL = apiUrl, QueryString = "?{0}={1}&{2}={3}&number={4}&text={5}",
                UserParamValue = "user", UserName = "shop", PasswordParamValue = "password", Password = "secret"
            };
        }

        [Fact]
        public void Config_BuildsQueryAndCodes()
        {
            var config = Config();
            Assert.True(config.IsValidSMSConfig);
            Assert.Equal("?user=shop&password=secret&number=9876543210&text=Hi", config.GetQueryStringOfAPI("9876543210", "Hi"));

            string otp = config.GeneratePassword(6, SMSType.OTPNumber);
            Assert.Equal(6, otp.Length);
            Assert.True(otp.All(char.IsDigit));
            string password = config.GeneratePassword(4, SMSType.Password);
            Assert.Equal(8, password.Length);
            Assert.True(password.All(char.IsLetterOrDigit));
            Assert.Equal("", config.GeneratePassword(4, (SMSType)5));

            config.Password = "";
            Assert.False(config.IsValidSMSConfig);
        }
    }
}
