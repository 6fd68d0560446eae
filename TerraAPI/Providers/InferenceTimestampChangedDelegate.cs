/*
 * Signature for handlers told that the inference timestamp changed.
 */
using System;

namespace TerraAPI.Providers
{
    public delegate void InferenceTimestampChangedDelegate(DateTime timestamp);
}
