/*
 * Internal signature that reports a double progress for an id and takes an Action<bool> callback.
 */
using System;

namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
