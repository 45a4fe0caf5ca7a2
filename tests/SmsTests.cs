/*
 * Exercises SMSApiConfig: building the gateway query string, generating OTPs and passwords, and
 * sending texts to an HTTP gateway at Settings.HttpBase. Config builds a config with fixed test
 * credentials and a given URL, and Gateway points it at a gateway path with credentials from
 * settings. The gateway test checks each reply's error code, job id and echoed messages. It then
 * checks that the failures written to the day's error log leave out the passwords.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ethics.HelperModules.CommonClass;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    public class SmsTests : TempDirTests
    {
        static SMSApiConfig Config(string apiUrl = "")
        {
            return new SMSApiConfig
            {
                ApiName = "ShopPOS", ApiURL = apiUrl, QueryString = "?{0}={1}&{2}={3}&number={4}&text={5}",
                UserParamValue = "user", UserName = "shop", PasswordParamValue = "password", Password = "secret"
            };
        }

        static SMSApiConfig Gateway(string path = "sms/send")
        {
            var config = Config(Settings.HttpBase + path);
            config.UserName = Settings.Get("SMS_USER");
            config.Password = Settings.Get("SMS_PASSWORD");
            return config;
        }

        [Fact]
        public async Task Gateway_SendsOtpPasswordAndText()
        {
            var config = Gateway();
            // The OTP text wraps the code in a fixed sentence that includes ApiName, and error
            // code 000 means the message was accepted.
            var otp = await config.SendPasswordSMS("9876543210", "482913", SMSType.OTPNumber);
            Assert.Equal(("000", "9876543210"), (otp.ErrorCode, otp.MessageData.Single().Number));
            Assert.Equal("Dear Member, Your OTP for ShopPOS is 482913 Set password your account.", otp.MessageData[0].MessageParts[0].Text);

            string password = config.GeneratePassword(0, SMSType.Password);
            // {0} is the generated password and {1} is ApiName, giving "<ApiName>: use
            // <password>".
            config.PasswordTextMessage = "{1}: use {0}";
            var sent = await config.SendPasswordSMS("9876543210", password, SMSType.Password);
            Assert.Equal("ShopPOS: use " + password, sent.MessageData[0].MessageParts[0].Text);
            // Job ids grow with each accepted send.
            Assert.True(sent.JobId > otp.JobId);

            // A comma-separated number list becomes one message per number, and the text reaches
            // the gateway unchanged despite & and %.
            var text = await config.SendSMS("9876543210,9123456789", "Tea & coffee: 50% off");
            Assert.Equal(new[] { "9876543210", "9123456789" }, text.MessageData.Select(m => m.Number));
            Assert.Equal("Tea & coffee: 50% off", text.MessageData[1].MessageParts[0].Text);

            config.Password = "wrong-pass";
            var refused = await config.SendPasswordSMS("9876543210", "1", SMSType.OTPNumber);
            // A refused login comes back as error code 001 with no job id rather than as an
            // exception.
            Assert.Equal(("001", (long?)null), (refused.ErrorCode, refused.JobId));
            Assert.Null((await config.SendSMS("9876543210", "x")).JobId);

            var missing = await Gateway("sms/nowhere").SendSMS("9876543210", "x");
            // HTTP failures are reported by status name and reason phrase in ErrorCode and
            // ErrorMessage.
            Assert.Equal(("NotFound", "Not Found"), (missing.ErrorCode, missing.ErrorMessage));
            Assert.Equal("BadRequest", (await Gateway().SendPasswordSMS("", "1", SMSType.OTPNumber)).ErrorCode);
            // The failures are logged without the request address and its credentials.
            string log = File.ReadAllText(LoggingTests.LogFile("ErroLog", DateTime.Now));
            Assert.DoesNotContain("wrong-pass", log);
            Assert.DoesNotContain(Settings.Get("SMS_PASSWORD"), log);
        }

        [Fact]
        public void Config_BuildsQueryAndCodes()
        {
            var config = Config();
            Assert.True(config.IsValidSMSConfig);
            // The placeholders fill in as user=shop and password=secret, followed by the number
            // and the text.
            Assert.Equal("?user=shop&password=secret&number=9876543210&text=Hi", config.GetQueryStringOfAPI("9876543210", "Hi"));

            string otp = config.GeneratePassword(6, SMSType.OTPNumber);
            Assert.Equal(6, otp.Length);
            Assert.True(otp.All(char.IsDigit));
            string password = config.GeneratePassword(4, SMSType.Password);
            // A Password length of 4 yields eight letters and digits, while OTPNumber gives
            // exactly the length asked for.
            Assert.Equal(8, password.Length);
            Assert.True(password.All(char.IsLetterOrDigit));
            // SMSType 5 gives an empty string.
            Assert.Equal("", config.GeneratePassword(4, (SMSType)5));

            config.Password = "";
            // An empty password makes the config invalid.
            Assert.False(config.IsValidSMSConfig);
        }
    }
}
