/*
 * Declares an exception hierarchy whose types add no members: each specific error type derives
 * directly from RcpException, which derives from System.Exception, so one catch of RcpException
 * covers them all.
 */
namespace Britetec.RcpPlus {
/// <summary>
/// None of these types declares a constructor, so each has only the parameterless one and its
/// instances carry the default message.
/// </summary>
public class RcpException : System.Exception {};
public class UnknownErrorException : RcpException {};
public class InvalidVersionException : RcpException {};
public class NotRegisteredException : RcpException {};
public class InvalidMethodException : RcpException {};
public class InvalidCmdException : RcpException {};
public class InvalidClientIdException : RcpException {};
public class InvalidAccessTypeException : RcpException {};
public class InvalidDatatTypeException : RcpException {};
public class WriteErrorException : RcpException {};
public class PacketSizeErrorException : RcpException {};
public class ReadNotSupportedException : RcpException {};
public class InvalidAuthorizationLevelException : RcpException {};
public class InvalidSessionIdException : RcpException {};
public class RetryLaterException : RcpException {};
public class ResponseTimeoutException : RcpException {};
public class ConnectionErrorException : RcpException {};
public class BadParameterException : RcpException {};
public class RegistrationFailedException : RcpException {};
public class InvalidAddressException : RcpException {};
};
