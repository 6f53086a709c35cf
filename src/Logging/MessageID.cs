/*
 * Identifiers for the kinds of messages that migration reports, one value per reported event.
 */
namespace MigrationLib.Logging
{
    public enum MessageID
    {
        Message_Migration_StepCompleted = 0x00002710,
        Message_Migration_RTPCLost = 0x00002711,
        Message_Migration_NewFileCreated = 0x00002712,
        Message_Migration_PS3UsingUnsupportedReverb = 0x00002713,
        Message_Migration_StateGroupNotFound = 0x00002714,
        Message_Migration_LFERemoved = 0x00002715,
    }
}
