/*
 * Two members by declaration order: OTPNumber is 0 and Password is 1.
 */
namespace Ethics.HelperModules.CommonClass
{
    public enum SMSType
    {
        OTPNumber,
        Password
    }
}
