/*
 * Names the three ways a caller can authenticate: none, basic or certificate.
 */
namespace HttpBackwardCompatibility.Enums {
  public enum TypeAuthentication {
    NONE,
    BASIC,
    CERTIFICATE
  }
}
