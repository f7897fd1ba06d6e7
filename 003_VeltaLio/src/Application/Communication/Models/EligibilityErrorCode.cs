namespace VeltaLio.Application.Communication.Models
{
  /// <summary>
  /// Account Eligibility Monitor Error Codes enumeration.
  /// </summary>
  public class EligibilityErrorCode
  {
    /// <summary>
    /// No Error Code
    /// </summary>
    public const int None = 0;
    /// <summary>
    /// Invalid Server URL
    /// </summary>
    public const int InvalidServerUrl = 1;
    /// <summary>
    /// Server Connection Error
    /// </summary>
    public const int ConnectionError = 2;
    /// <summary>
    /// Server Error Code
    /// </summary>
    public const int ServerError = 3;
    /// <summary>
    /// Application Error Code
    /// </summary>
    public const int ApplicationError = 5;
  }
}
