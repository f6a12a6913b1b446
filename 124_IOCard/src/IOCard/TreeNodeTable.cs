namespace IOCard
{
  /// <summary>
  /// Gain and AchievedGain keys; their names also label queues.
  /// </summary>
  enum TreeNodeTable
  {
    Gain = 0,
    AchievedGain = 1
  }
}
