/*
 * Lets a component return a typed value while reporting its status as a ResponseDto through an out
 * parameter.
 */
using HttpBackwardCompatibility.Dtos;

namespace HttpBackwardCompatibility {
  public interface IComponent<T> {
    T Response(out ResponseDto response);
  }
}
