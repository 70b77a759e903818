/*
 * Severities numbered upward from DEBUG 0 to FATAL 4, which allows numeric threshold comparisons.
 */
namespace omniata {
 
  public enum LogLevel {
    DEBUG=0,
    INFO=1,
    WARN=2,
    ERROR=3,
    FATAL=4
  }
   
}
