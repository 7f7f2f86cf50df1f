/*
 * Names the two web service styles a caller can choose: Rest or Soap.
 */
namespace HttpBackwardCompatibility.Enums {
  public enum WebServiceEnum {
    Rest,
    Soap
  }
}
