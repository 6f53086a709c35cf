using System;
using System.Linq;
using MigrationLib.Logging;
using Xunit;

namespace MigrationLib.Tests
{
    /// <summary>
    /// One test a step: documents written at the step's source version, migrated to 56 and read
    /// back with paths that the later steps leave in place.
    /// </summary>
    public class MigrationStepTests
    {
        const string ActorMixer = "Actor-Mixer Hierarchy/Default Work Unit.wwu";
        const string InteractiveMusic = "Interactive Music Hierarchy/Default Work Unit.wwu";
        const string MasterMixer = "Master-Mixer Hierarchy/Default Work Unit.wwu";
        const string Events = "Events/Default Work Unit.wwu";
        const string Effects = "Effects/Default Work Unit.wwu";
        const string States = "States/Default Work Unit.wwu";

        [Fact]
        public void Step22To23TurnsSoundBankEventListsIntoObjectRefs()
        {
            using (TestProject p = new TestProject(22))
            {
                const string soundBanks = "SoundBanks/Default Work Unit.wwu";
                p.Add(soundBanks, "<SoundBanks><SoundBank Name='B' ID='{00000000-0000-0000-0000-0000000000B1}'>" +
                    "<EventList><EventInfo Name='Play' ID='{00000000-0000-0000-0000-0000000000E1}' Origin='Auto'/></EventList>" +
                    "<DialogueEventList><DialogueEventInfo Name='Talk' ID='{00000000-0000-0000-0000-0000000000D1}'/></DialogueEventList></SoundBank></SoundBanks>");

                Assert.True(p.Migrate());

                Assert.Equal(1, p.Count(soundBanks, "//SoundBank/ObjectInclusionList/ObjectRef[@Name='Play' and @ID='{00000000-0000-0000-0000-0000000000E1}' and @Origin='Auto' and @Filter='7']"));
                Assert.Equal(1, p.Count(soundBanks, "//SoundBank/ObjectInclusionList/ObjectRef[@Name='Talk' and @Origin='Manual' and @Filter='7']"));
                Assert.Equal(1, p.Count(soundBanks, "//SoundBank[ObjectExclusionList and GameSyncExclusionList]"));
                Assert.Equal(0, p.Count(soundBanks, "//EventList | //DialogueEventList"));
            }
        }
    }
}
