/*
 * Defines integer enrollment error codes numbered 1 through 8: six auth codes, one internal server
 * error code and one unknown-auth code, all compile-time constants.
 */
namespace AgentEnrollment.EnrollmentInfo
{
    public class EnrollmentErrorCode
    {
        public const int SERVER_STATUS_CODE_AUTH_1001 = 1;
        public const int SERVER_STATUS_CODE_AUTH_1002 = 2;
        public const int SERVER_STATUS_CODE_AUTH_1003 = 3;
        public const int SERVER_STATUS_CODE_AUTH_1004 = 4;
        public const int SERVER_STATUS_CODE_AUTH_1005 = 5;
        public const int SERVER_STATUS_CODE_AUTH_1006 = 6;
        public const int SERVER_STATUS_CODE_INTERNAL_ERROR = 7;
        public const int STATUS_CODE_AUTH_UNKNOWN = 8;
    }
}
