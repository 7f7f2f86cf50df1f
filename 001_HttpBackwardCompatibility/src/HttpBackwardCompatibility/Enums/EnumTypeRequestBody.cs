/*
 * Tells RestRequest whether data is a file path to read or the body itself.
 */
namespace HttpBackwardCompatibility.Enums {
  public enum EnumTypeRequestBody {
    FILE,
    RAW
  }
}
