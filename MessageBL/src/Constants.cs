/*
 * Groups the plugin's fixed string values as constants, so other code refers to these names and
 * identifiers by constant.
 */
using System;

namespace MessageBL
{
    class Constants
    {
        public const String PLUGIN_NAME = "MessageBL";
        public const String MITEVEL_SMID = "MiteVel";
        public const String GURULEARN = "GURULearn";
        public const String MESSAGE_FEATURE_NAME = "MiteVelUpdate";
        public const String CHECKVUMESSAGES = "PreInstall";
        public const String ENABLEHOTTOPICS = "EnableHotTopics";
    }
}
