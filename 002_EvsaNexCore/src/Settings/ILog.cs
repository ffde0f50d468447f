namespace EvsaNex.Core.Settings;

///<summary>Where the core writes its log lines.</summary>
public interface ILog
{
  void Info(string message);

  /// <summary>
  /// The exception may be null when there is only a message to log.
  /// </summary>
  void Error(string message, Exception? exception = null);
}
