/*
 * Tests one migration step per test through TestProject. Each test adds documents with p.Add and
 * calls p.Migrate, which must return true. Only then does it read the migrated files with XPath:
 * p.Count gives the number of matches, and p.Value gives a node's string, or null when nothing
 * matches. Every project is disposed by a using block. Each run continues past the tested step, so
 * some expected names are the ones later steps give. Two tests run under a German culture to check
 * number handling.
 */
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
        /// <summary>
        /// Paths of the default work units, relative to the project. The same string is passed to
        /// p.Add and to the later p.Count and p.Value calls, so the two must match exactly.
        /// </summary>
        const string ActorMixer = "Actor-Mixer Hierarchy/Default Work Unit.wwu";
        const string InteractiveMusic = "Interactive Music Hierarchy/Default Work Unit.wwu";
        const string MasterMixer = "Master-Mixer Hierarchy/Default Work Unit.wwu";
        const string Events = "Events/Default Work Unit.wwu";
        const string Effects = "Effects/Default Work Unit.wwu";
        const string States = "States/Default Work Unit.wwu";

        /// <summary>
        /// Two kinds of entry are given. An EventInfo must keep its Origin='Auto', while a
        /// DialogueEventInfo, which has no Origin, must come out with Origin='Manual'. Both must
        /// get Filter='7'.
        /// </summary>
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
                // The step must add ObjectExclusionList and GameSyncExclusionList elements beside
                // the inclusion list, although the input has neither.
                Assert.Equal(1, p.Count(soundBanks, "//SoundBank[ObjectExclusionList and GameSyncExclusionList]"));
                // Zero matches for the union shows that both old list elements are removed, not
                // merely emptied.
                Assert.Equal(0, p.Count(soundBanks, "//EventList | //DialogueEventList"));
            }
        }

        /// <summary>
        /// M covers the full path of the 25-to-26 step: every attribute copied, PropertyList
        /// copied, and CurveList copied under PluginData after it gains Version='1'. N has neither
        /// list, so its PluginData must come out empty.
        /// </summary>
        [Fact]
        public void Step25To26TurnsMotionGeneratorsIntoMotionSources()
        {
            using (TestProject p = new TestProject(25))
            {
                p.Add(ActorMixer, "<AudioObjects><ActorMixer Name='A' ID='{00000000-0000-0000-0000-0000000000A1}'><ChildrenList>" +
                    "<MotionGenerator Name='M' ID='{00000000-0000-0000-0000-0000000000A2}' ShortID='7'><PropertyList><Property Name='Duration' Type='Real64' Value='2'/></PropertyList>" +
                    "<CurveList><Curve Name='C'/></CurveList></MotionGenerator><MotionGenerator Name='N' ID='{00000000-0000-0000-0000-0000000000A3}'/></ChildrenList></ActorMixer></AudioObjects>");

                Assert.True(p.Migrate());

                Assert.Equal(0, p.Count(ActorMixer, "//MotionGenerator"));
                // ShortID is checked as well, because the step copies every attribute of the old
                // element rather than a fixed set.
                Assert.Equal(1, p.Count(ActorMixer, "//ActorMixer/ChildrenList/MotionSource[@Name='M' and @ID='{00000000-0000-0000-0000-0000000000A2}' and @ShortID='7']"));
                Assert.Equal("2", p.Value(ActorMixer, "//MotionSource/PropertyList/Property[@Name='Duration']/@Value"));
                Assert.Equal(1, p.Count(ActorMixer, "//MotionSource/PluginData/CurveList[@Version='1']/Curve[@Name='C']"));
                // not(*) proves that N's PluginData exists but has no child elements, the case
                // where CurveList is missing.
                Assert.Equal(1, p.Count(ActorMixer, "//MotionSource[@Name='N']/PluginData[not(*)]"));
            }
        }

        /// <summary>
        /// Three projects are migrated: one with no post-generation step property, one whose Linked
        /// step is 0, and one whose step 2 sits in SharedValues instead of the project's own
        /// PropertyList.
        /// </summary>
        [Fact]
        public void Step29To30AddsGenerationCommandsByPostGenerationStep()
        {
            const string linkedStep = "<Property Name='SoundBankPostGenerateStep' Type='int16'><ValueList><Value Platform='Linked'>{0}</Value></ValueList></Property>";
            const string description = "//Property[@Name='SoundBankPostGenerateCustomCmdDescription']/ValueList/Value[@Platform='Windows']";
            const string commandLine = "//Property[@Name='SoundBankPostGenerateCustomCmdLines']/ValueList/Value[@Platform='{0}']";

            using (TestProject p = new TestProject(29))
            {
                // With no step property, the expected result is a Windows description 'Copy
                // Streamed Files' and a Windows command line mentioning AkCopyStreamedFiles, while
                // the Linked values stay empty.
                Assert.True(p.Migrate());

                Assert.Equal("Copy Streamed Files", p.Value("P.wproj", description));
                Assert.Contains("AkCopyStreamedFiles", p.Value("P.wproj", string.Format(commandLine, "Windows")));
                Assert.Equal("", p.Value("P.wproj", string.Format(commandLine, "Linked")));
                Assert.Equal("", p.Value("P.wproj", "//Property[@Name='SoundBankPreGenerateCustomCmdLines']/ValueList/Value[@Platform='Linked']"));
                // The predicate [.=''] counts only Value elements with empty text, so a single
                // non-empty pre-generation description would drop the count below five.
                Assert.Equal(5, p.Count("P.wproj", "//Property[@Name='SoundBankPreGenerateCustomCmdDescription']/ValueList/Value[.='']"));
            }

            // Step 0 must give an empty description and an empty Windows command line, unlike the
            // default case above, where the command is filled in.
            using (TestProject p = new TestProject(29, "<PropertyList>" + string.Format(linkedStep, "0") + "</PropertyList>"))
            {
                Assert.True(p.Migrate());

                Assert.Equal("", p.Value("P.wproj", description));
                Assert.Equal("", p.Value("P.wproj", string.Format(commandLine, "Windows")));
            }

            // With the step inside SharedValues the description is still empty, but the Windows
            // command line must not exist at all, which p.Value reports as null rather than an
            // empty string.
            using (TestProject p = new TestProject(29, "<SharedValues><SharedPropertyList><PropertyList>" + string.Format(linkedStep, "2") + "</PropertyList></SharedPropertyList></SharedValues>"))
            {
                Assert.True(p.Migrate());

                Assert.Equal("", p.Value("P.wproj", description));
                Assert.Null(p.Value("P.wproj", string.Format(commandLine, "Windows")));
            }
        }

        [Fact]
        public void Step30To31SetsInitialValueOfGameParametersToTheMidpoint()
        {
            // German formatting uses a comma as the decimal separator, so the dotted strings below
            // pass only if the step does not parse or print numbers with that culture.
            using (TestProject p = new TestProject(30))
            using (new CultureScope("de-DE"))
            {
                const string gameParameters = "Game Parameters/Default Work Unit.wwu";
                p.Add(gameParameters, "<GameParameters><GameParameter Name='G1' ID='{00000000-0000-0000-0000-0000000000C1}'><PropertyList>" +
                    "<Property Name='Min' Type='Real64'><ValueList><Value>-10.5</Value></ValueList></Property>" +
                    "<Property Name='Max' Type='Real64'><ValueList><Value>31.5</Value></ValueList></Property></PropertyList></GameParameter>" +
                    "<GameParameter Name='G2' ID='{00000000-0000-0000-0000-0000000000C2}'/></GameParameters>");

                Assert.True(p.Migrate());

                // G1's InitialValue is the midpoint of Min and Max: (-10.5 + 31.5) / 2 = 21 / 2 =
                // 10.5, written under Platform='NotApplicable'.
                Assert.Equal("10.5", p.Value(gameParameters, "//GameParameter[@Name='G1']/PropertyList/Property[@Name='InitialValue']/ValueList/Value[@Platform='NotApplicable']"));
                // G2 has no PropertyList, and so no Min or Max, yet an InitialValue of 50 is still
                // expected.
                Assert.Equal("50", p.Value(gameParameters, "//GameParameter[@Name='G2']/PropertyList/Property[@Name='InitialValue']/ValueList/Value[@Platform='NotApplicable']"));
            }
        }

        [Fact]
        public void Step31To32SetsConversionQualityBelow24000Hz()
        {
            // The GUID braces are doubled because this is a string.Format template whose only
            // placeholder, {0}, receives the Value elements.
            const string source = "<AudioObjects><Sound Name='S' ID='{{00000000-0000-0000-0000-0000000000D1}}'><ChildrenList><AudioFileSource Name='A' ID='{{00000000-0000-0000-0000-0000000000D2}}'>" +
                "<PropertyList><Property Name='SampleRate' Type='int32'><ValueList>{0}</ValueList></Property></PropertyList></AudioFileSource></ChildrenList></Sound></AudioObjects>";
            const string quality = "//Property[@Name='SRConversionQuality']/ValueList/Value[@Platform='{0}']";
            using (TestProject p = new TestProject(31))
            {
                // 22050 Hz is below 24000, so Windows must get SRConversionQuality 1; PS3 at 48000
                // is not, so it must get none.
                p.Add(ActorMixer, string.Format(source, "<Value Platform='Windows'>22050</Value><Value Platform='PS3'>48000</Value>"));
                p.Add(InteractiveMusic, string.Format(source, "<Value Platform='Wii'>11025</Value>"));
                // The same Sound placed in the Events work unit must stay unchanged while the
                // Interactive Music copy is converted, so the step acts only on some work unit
                // files.
                p.Add(Events, string.Format(source, "<Value Platform='Wii'>11025</Value>"));

                Assert.True(p.Migrate());

                Assert.Equal("1", p.Value(ActorMixer, string.Format(quality, "Windows")));
                Assert.Null(p.Value(ActorMixer, string.Format(quality, "PS3")));
                Assert.Equal("1", p.Value(InteractiveMusic, string.Format(quality, "Wii")));
                Assert.Null(p.Value(Events, string.Format(quality, "Wii")));
            }
        }

        [Fact]
        public void Step33To34CopiesWindowsToMacWithNewIds()
        {
            // The project starts with a Windows SoundBankPaths value, which the last assertion
            // requires not to be copied to Mac.
            using (TestProject p = new TestProject(33, "<PropertyList><Property Name='SoundBankPaths' Type='string'><ValueList><Value Platform='Windows'>Banks</Value></ValueList></Property></PropertyList>"))
            {
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-0000000000E1}'>" +
                    "<PropertyList><Property Name='Volume' Type='Real64'><ValueList><Value Platform='Windows'>-3</Value></ValueList></Property></PropertyList>" +
                    "<CustomEffect Platform='Windows'><Effect Name='FX' ID='{00000000-0000-0000-0000-0000000000E2}' ShortID='11'/></CustomEffect>" +
                    "<ConversionPluginInfo Platform='Windows'><ConversionPlugin Name='' ID='{00000000-0000-0000-0000-0000000000E3}' PluginID='1'/></ConversionPluginInfo></Sound></AudioObjects>");

                Assert.True(p.Migrate());

                // The Windows value -3 must appear for Mac as well, and the Windows value itself
                // must remain.
                Assert.Equal("-3", p.Value(ActorMixer, "//Sound/PropertyList/Property[@Name='Volume']/ValueList/Value[@Platform='Mac']"));
                Assert.Equal("-3", p.Value(ActorMixer, "//Sound/PropertyList/Property[@Name='Volume']/ValueList/Value[@Platform='Windows']"));
                // The Mac copy of the effect must carry a new GUID, and its ShortID must equal
                // ShortIDGenerator.Compute of that GUID, the FNV-1 hash of its 16 bytes; the
                // Windows original keeps ShortID 11.
                string id = p.Value(ActorMixer, "//CustomEffect[@Platform='Mac']/Effect[@Name='FX']/@ID");
                Assert.NotEqual("{00000000-0000-0000-0000-0000000000E2}", id);
                Assert.Equal(ShortIDGenerator.Compute(new Guid(id)).ToString(), p.Value(ActorMixer, "//CustomEffect[@Platform='Mac']/Effect/@ShortID"));
                Assert.Equal("11", p.Value(ActorMixer, "//CustomEffect[@Platform='Windows']/Effect/@ShortID"));
                // Conversion plugins are duplicated for Mac in the same way, with a new ID.
                Assert.NotEqual("{00000000-0000-0000-0000-0000000000E3}", p.Value(ActorMixer, "//ConversionPluginInfo[@Platform='Mac']/ConversionPlugin/@ID"));
                Assert.Equal(0, p.Count("P.wproj", "//Property[@Name='SoundBankPaths']/ValueList/Value[@Platform='Mac']"));
            }
        }

        [Fact]
        public void Step34To35ExcludesMacWhereWindowsIsExcluded()
        {
            using (TestProject p = new TestProject(34))
            {
                // S excludes Windows and so must exclude Mac too; T excludes only PS3 and must
                // gain no Mac exclusion.
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-0000000000F1}'><ExcludedPlatformList><Platform>Windows</Platform></ExcludedPlatformList></Sound>" +
                    "<Sound Name='T' ID='{00000000-0000-0000-0000-0000000000F2}'><ExcludedPlatformList><Platform>PS3</Platform></ExcludedPlatformList></Sound></AudioObjects>");

                Assert.True(p.Migrate());

                Assert.Equal(1, p.Count(ActorMixer, "//Sound[@Name='S']/ExcludedPlatformList/Platform[.='Mac']"));
                Assert.Equal(0, p.Count(ActorMixer, "//Sound[@Name='T']/ExcludedPlatformList/Platform[.='Mac']"));
            }
        }

        [Fact]
        public void Step37To38MovesConversionPropertiesIntoCustomConversion()
        {
            using (TestProject p = new TestProject(37))
            {
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-000000000101}'><ChildrenList><AudioFileSource Name='A' ID='{00000000-0000-0000-0000-000000000102}'><PropertyList>" +
                    "<Property Name='VolumeOffset' Type='Real64'><ValueList><Value Platform='Linked'>2</Value></ValueList></Property>" +
                    "<Property Name='FixLoopPoints' Type='bool'><ValueList><Value Platform='Linked'>True</Value></ValueList></Property>" +
                    "<Property Name='Channels' Type='int16'><ValueList><Value Platform='Linked'>1</Value></ValueList></Property></PropertyList>" +
                    "<ConversionPluginInfoList><ConversionPluginInfo Platform='Linked'><ConversionPlugin Name='' ID='{00000000-0000-0000-0000-000000000103}' PluginID='1'/></ConversionPluginInfo></ConversionPluginInfoList>" +
                    "<AudioFile>a.wav</AudioFile></AudioFileSource></ChildrenList></Sound></AudioObjects>");
                // One user settings file has a ConversionSettings element and one does not, so the
                // test checks both that the element is removed and that a file without it keeps
                // its other content.
                p.Add("P.user.wsettings", "<UserProjectSettings><ConversionSettings/><Other/></UserProjectSettings>", 0, "UserSettings");
                p.Add("Q.user.wsettings", "<UserProjectSettings><Other/></UserProjectSettings>", 0, "UserSettings");

                Assert.True(p.Migrate());

                // Of the three input properties, VolumeOffset must stay first, OverrideConversion
                // must be added second, FixLoopPoints must vanish and Channels must move into the
                // conversion.
                Assert.Equal(new[] { "VolumeOffset", "OverrideConversion" }, new[] { 1, 2 }.Select(i => p.Value(ActorMixer, "//AudioFileSource/PropertyList/Property[" + i + "]/@Name")));
                Assert.Equal("True", p.Value(ActorMixer, "//AudioFileSource/PropertyList/Property[@Name='OverrideConversion']/ValueList/Value[@Platform='Linked']"));
                // The old ConversionPluginInfoList, with its plugin ID unchanged, and the Channels
                // property end up under the Linked CustomConversion's Conversion; the checks that
                // follow show nothing is left at the old place.
                const string conversion = "//AudioFileSource/ConversionInfo/CustomConversion[@Platform='Linked']/Conversion";
                Assert.Equal(1, p.Count(ActorMixer, conversion + "/ConversionPluginInfoList/ConversionPluginInfo/ConversionPlugin[@ID='{00000000-0000-0000-0000-000000000103}']"));
                Assert.Equal("Channels", p.Value(ActorMixer, conversion + "/PropertyList/Property/@Name"));
                Assert.Equal(1, p.Count(ActorMixer, conversion + "/PropertyList/Property"));
                Assert.Equal(0, p.Count(ActorMixer, "//FixLoopPoints | //AudioFileSource/ConversionPluginInfoList"));
                Assert.Equal(0, p.Count("P.user.wsettings", "//ConversionSettings"));
                Assert.Equal(1, p.Count("P.user.wsettings", "//UserProjectSettings/Other"));
                Assert.Equal(1, p.Count("Q.user.wsettings", "//UserProjectSettings/Other"));
            }
        }

        [Fact]
        public void Step38To39MovesPlugins103And110ToCompany256()
        {
            using (TestProject p = new TestProject(38))
            {
                p.Add(Effects, "<Effects><Effect Name='E1' ID='{00000000-0000-0000-0000-000000000111}' CompanyID='66' PluginID='103'/>" +
                    "<Effect Name='E2' ID='{00000000-0000-0000-0000-000000000112}' CompanyID='66' PluginID='104'/>" +
                    "<Effect Name='E3' ID='{00000000-0000-0000-0000-000000000113}' CompanyID='0' PluginID='110'/>" +
                    "<SharedPropertyList Name='S' CompanyID='66' PluginID='110'/></Effects>");

                Assert.True(p.Migrate());

                // Only CompanyID 66 together with PluginID 103 or 110 changes to 256: E1 (66, 103)
                // changes, E2 (66, 104) and E3 (0, 110) keep their values, and the
                // SharedPropertyList (66, 110) changes as well.
                Assert.Equal(new[] { "256", "66", "0" }, new[] { "E1", "E2", "E3" }.Select(n => p.Value(Effects, "//Effect[@Name='" + n + "']/@CompanyID")));
                Assert.Equal("256", p.Value(Effects, "//SharedPropertyList/@CompanyID"));
            }
        }

        [Fact]
        public void Step39To40RemovesDeprecatedReverbsAndTheirFolders()
        {
            using (TestProject p = new TestProject(39))
            {
                // Old holds only a deprecated reverb and must go. 'Wwise Reverb Lite' holds only a
                // Delay yet must go too, so here the folder's name decides, not its contents.
                // Mixed survives with only its reverb removed.
                p.Add(Effects, "<Effects><Folder Name='Old' ID='{00000000-0000-0000-0000-000000000121}'><Effect Name='R1' ID='{00000000-0000-0000-0000-000000000122}' PluginName='Wwise Reverb (Deprecated)'/></Folder>" +
                    "<Folder Name='Wwise Reverb Lite' ID='{00000000-0000-0000-0000-000000000123}'><Effect Name='D1' ID='{00000000-0000-0000-0000-000000000124}' PluginName='Wwise Delay'/></Folder>" +
                    "<Folder Name='Mixed' ID='{00000000-0000-0000-0000-000000000125}'><Effect Name='R2' ID='{00000000-0000-0000-0000-000000000126}' PluginName='Wwise Reverb Lite (Deprecated)'/><Effect Name='D2' ID='{00000000-0000-0000-0000-000000000127}' PluginName='Wwise Delay'/></Folder></Effects>");
                const string factory = "Effects/Factory Effects.wwu";
                // This file is added with an extra argument of 56, yet its deprecated reverb R3
                // must still be removed and Delay D3 kept. Its effects sit in a WorkUnit's
                // ChildrenList rather than in folders.
                p.Add(factory, "<Effects><WorkUnit Name='Factory Effects' ID='{00000000-0000-0000-0000-000000000128}'><ChildrenList><Effect Name='R3' ID='{00000000-0000-0000-0000-000000000129}' PluginName='Wwise Reverb (Deprecated)'/>" +
                    "<Effect Name='D3' ID='{00000000-0000-0000-0000-00000000012A}' PluginName='Wwise Delay'/></ChildrenList></WorkUnit></Effects>", 56);

                Assert.True(p.Migrate());

                Assert.Equal("Mixed", p.Value(Effects, "//Folder/@Name"));
                Assert.Equal(1, p.Count(Effects, "//Folder"));
                // Only D2 remains, so D1 is removed along with its folder rather than moved
                // elsewhere.
                Assert.Equal("D2", p.Value(Effects, "//Effect/@Name"));
                Assert.Equal(1, p.Count(Effects, "//Effect"));
                Assert.Equal(0, p.Count(factory, "//Effect[@Name='R3']"));
                Assert.Equal(1, p.Count(factory, "//Effect[@Name='D3']"));
            }
        }

        [Fact]
        public void Step40To41HidesPlatformsAkNp1AndIos()
        {
            using (TestProject p = new TestProject(40))
            {
                // No documents are added, and only the project file's IsPlatformDisplayed values
                // are checked.
                Assert.True(p.Migrate());

                // AK_NP1 is renamed NGP, then VitaSW, by later steps.
                Assert.Equal("False", p.Value("P.wproj", "//Project/PropertyList/Property[@Name='IsPlatformDisplayed']/ValueList/Value[@Platform='iOS']"));
                Assert.Equal("False", p.Value("P.wproj", "//Project/PropertyList/Property[@Name='IsPlatformDisplayed']/ValueList/Value[@Platform='VitaSW']"));
            }
        }

        [Fact]
        public void Step41To42TurnsStatePropertiesIntoCustomStates()
        {
            const string groupId = "{00000000-0000-0000-0000-000000000131}";
            const string onId = "{00000000-0000-0000-0000-000000000132}";
            const string offId = "{00000000-0000-0000-0000-000000000133}";
            const string lostGroupId = "{00000000-0000-0000-0000-000000000134}";
            const string volume = "<Property Name='Volume' Type='Real64'><ValueList><Value Platform='Linked'>-6</Value></ValueList></Property>";
            using (TestProject p = new TestProject(41))
            {
                // Group G has three states: None with no properties, On with Volume, Pitch and
                // PitchMeaning, and Off with only Volume.
                p.Add(States, "<States><StateGroup Name='G' ID='" + groupId + "'><ChildrenList><State Name='None' ID='{00000000-0000-0000-0000-000000000135}'/>" +
                    "<State Name='On' ID='" + onId + "'><PropertyList>" + volume +
                    "<Property Name='Pitch' Type='int32'><ValueList><Value Platform='Linked'>5</Value></ValueList></Property>" +
                    "<Property Name='PitchMeaning' Type='int16'><ValueList><Value Platform='Linked'>0</Value></ValueList></Property></PropertyList></State>" +
                    "<State Name='Off' ID='" + offId + "'><PropertyList>" + volume + "</PropertyList></State></ChildrenList></StateGroup></States>");
                // S uses On with UseReference and Off with Disable, and its
                // StateSynchronizationType is 2. Lost references a group ID that no States
                // document defines.
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-000000000136}'>" +
                    "<PropertyList><Property Name='StateSynchronizationType' Type='int16'><ValueList><Value Platform='Linked'>2</Value></ValueList></Property></PropertyList>" +
                    "<StateInfo><StateGroupRef Name='G' ID='" + groupId + "'/><StateUsageList>" +
                    "<StateUsage UsageOfReferenceState='UseReference'><StateRef Name='On' ID='" + onId + "'/></StateUsage>" +
                    "<StateUsage UsageOfReferenceState='Disable'><StateRef Name='Off' ID='" + offId + "'/></StateUsage></StateUsageList></StateInfo></Sound>" +
                    "<Sound Name='Lost' ID='{00000000-0000-0000-0000-000000000137}'><StateInfo><StateGroupRef Name='X' ID='" + lostGroupId + "'/></StateInfo></Sound></AudioObjects>");

                Assert.True(p.Migrate());

                const string stateInfo = "//Sound[@Name='S']/StateInfo";
                // The synchronization type 2 moves from the Sound's property onto the new
                // StateGroupInfo as MusicSyncType.
                Assert.Equal("2", p.Value(ActorMixer, stateInfo + "/StateGroupList/StateGroupInfo[StateGroupRef/@ID='" + groupId + "']/@MusicSyncType"));
                // Only On, the UseReference state, yields a CustomState; Off, set to Disable,
                // yields none.
                Assert.Equal(1, p.Count(ActorMixer, stateInfo + "/CustomStateList/CustomState"));
                const string custom = stateInfo + "/CustomStateList/CustomState[StateRef/@ID='" + onId + "']/State[@Name='Custom State']/PropertyList/Property";
                Assert.Equal("Volume", p.Value(ActorMixer, custom + "/@Name"));
                // The custom state holds only Volume; Pitch and PitchMeaning from On are not
                // carried over.
                Assert.Equal(1, p.Count(ActorMixer, custom));
                Assert.Equal(0, p.Count(ActorMixer, "//StateUsage | //StateUsageList | //StateInfo/StateGroupRef | //Property[@Name='StateSynchronizationType']"));
                // The properties are removed from the States document once they are placed in the
                // Sound.
                Assert.Equal(0, p.Count(States, "//State/PropertyList"));
                // For Lost, exactly one StateGroupNotFound message is expected, with two tokens:
                // the missing group ID in lower case, then the Sound's ID as written.
                Assert.Equal(new[] { new[] { lostGroupId.ToLower(), "{00000000-0000-0000-0000-000000000137}" } }, p.Logged(MessageID.Message_Migration_StateGroupNotFound));
            }
        }

        [Fact]
        public void Step42To43DropsDefaultLanguageExclusionsAndHidesAkNp2()
        {
            // Sound {0} gets Windows 0 and PS3 {1}. The name also completes its ID, so A and B
            // give distinct GUIDs ending in 14A and 14B.
            const string sound = "<Sound Name='{0}' ID='{{00000000-0000-0000-0000-00000000014{0}}}'><PropertyList><Property Name='LanguageExclusion' Type='int32'><ValueList>" +
                "<Value Platform='Windows'>0</Value><Value Platform='PS3'>{1}</Value></ValueList></Property></PropertyList></Sound>";
            using (TestProject p = new TestProject(42))
            {
                p.Add(ActorMixer, "<AudioObjects>" + string.Format(sound, "A", "0") + string.Format(sound, "B", "3") + "</AudioObjects>");

                Assert.True(p.Migrate());

                // A has 0 on both platforms, so every value is dropped, and the property goes with
                // them.
                Assert.Equal(0, p.Count(ActorMixer, "//Sound[@Name='A']/PropertyList/Property"));
                // B keeps only its PS3 value 3; its Windows 0 is removed.
                Assert.Equal("PS3", p.Value(ActorMixer, "//Sound[@Name='B']//Value/@Platform"));
                Assert.Equal(1, p.Count(ActorMixer, "//Sound[@Name='B']//Value"));
                // AK_NP2 is renamed 3DS by a later step.
                Assert.Equal("False", p.Value("P.wproj", "//Project/PropertyList/Property[@Name='IsPlatformDisplayed']/ValueList/Value[@Platform='3DS']"));
                // Exactly one IsPlatformDisplayed value must exist afterwards: the hidden 3DS one.
                Assert.Equal(1, p.Count("P.wproj", "//Property[@Name='IsPlatformDisplayed']/ValueList/Value"));
            }
        }

        [Fact]
        public void Step43To44MakesRelativeStatePropertiesADelta()
        {
            using (TestProject p = new TestProject(43))
            using (new CultureScope("de-DE"))
            {
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-000000000151}'>" +
                    "<PropertyList><Property Name='Volume' Type='Real64'><ValueList><Value Platform='Linked'>-2.5</Value></ValueList></Property></PropertyList>" +
                    "<StateInfo><StateGroupList><StateGroupInfo><StateGroupRef Name='G' ID='{00000000-0000-0000-0000-000000000152}'/></StateGroupInfo></StateGroupList>" +
                    "<CustomStateList><CustomState><StateRef Name='On' ID='{00000000-0000-0000-0000-000000000153}'/><State Name='Custom State' ID='{00000000-0000-0000-0000-000000000154}'><PropertyList>" +
                    "<Property Name='Volume' Type='Real64'><ValueList><Value Platform='Linked'>6.25</Value></ValueList></Property>" +
                    "<Property Name='VolumeMeaning' Type='int16'><ValueList><Value Platform='Linked'>1</Value></ValueList></Property></PropertyList></State></CustomState></CustomStateList></StateInfo></Sound></AudioObjects>");

                Assert.True(p.Migrate());

                const string properties = "//CustomState/State/PropertyList/Property";
                // VolumeMeaning is removed, leaving Volume as the only custom-state property.
                Assert.Equal(1, p.Count(ActorMixer, properties));
                // The custom Volume 6.25, marked relative by VolumeMeaning 1, becomes a delta from
                // the Sound's own Volume -2.5: 6.25 - (-2.5) = 8.75, stored under NotApplicable.
                Assert.Equal("8.75", p.Value(ActorMixer, properties + "[@Name='Volume']/ValueList/Value[@Platform='NotApplicable']"));
            }
        }

        [Fact]
        public void Step45To46RenamesAkNp1AndAkNp2()
        {
            using (TestProject p = new TestProject(45))
            {
                // Both old names appear as exclusions, and AK_NP2 also as a value's Platform, so
                // renaming is checked in element text and in attributes. Their order must be kept.
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-000000000161}'><ExcludedPlatformList><Platform>AK_NP1</Platform><Platform>AK_NP2</Platform></ExcludedPlatformList>" +
                    "<PropertyList><Property Name='Volume' Type='Real64'><ValueList><Value Platform='AK_NP2'>1</Value></ValueList></Property></PropertyList></Sound></AudioObjects>");

                Assert.True(p.Migrate());

                // NGP is renamed VitaSW by a later step.
                Assert.Equal(new[] { "VitaSW", "3DS" }, new[] { 1, 2 }.Select(i => p.Value(ActorMixer, "//ExcludedPlatformList/Platform[" + i + "]")));
                Assert.Equal("1", p.Value(ActorMixer, "//Value[@Platform='3DS']"));
            }
        }

        [Fact]
        public void Step46To47SetsManualFadesOnSequencingInfo()
        {
            using (TestProject p = new TestProject(46))
            {
                // SequencingInfo has no fade attributes in the input; both FadeInMode and
                // FadeOutMode must come out as Manual.
                p.Add(InteractiveMusic, "<InteractiveMusic><MusicSegment Name='Seg' ID='{00000000-0000-0000-0000-000000000171}'><SequencingInfo/></MusicSegment></InteractiveMusic>");

                Assert.True(p.Migrate());

                Assert.Equal(1, p.Count(InteractiveMusic, "//SequencingInfo[@FadeInMode='Manual' and @FadeOutMode='Manual']"));
            }
        }

        [Fact]
        public void Step47To48TurnsSequencesIntoClipsAndCuesIntoMusicCues()
        {
            const string cue = "<Cue><Name>N</Name><CustomName>{0}</CustomName><Type>{1}</Type><Time>{2}</Time></Cue>";
            using (TestProject p = new TestProject(47))
            {
                // The single Clip's PlayAt, BeginTrim and EndTrim must become the properties
                // PlayAt, BeginTrimOffset and EndTrimOffset with the same values 100, 5 and -5.
                p.Add(InteractiveMusic, "<InteractiveMusic><MusicTrack Name='T' ID='{00000000-0000-0000-0000-000000000181}'><Sequence><Clip><PlayAt>100</PlayAt><BeginTrim>5</BeginTrim><EndTrim>-5</EndTrim>" +
                    "<AudioSourceRef Name='a' ID='{00000000-0000-0000-0000-000000000182}'/></Clip></Sequence></MusicTrack>" +
                    "<MusicSegment Name='Seg' ID='{00000000-0000-0000-0000-000000000183}'>" + string.Format(cue, "Custom Cue", "Entry", "0") + string.Format(cue, "Out", "Exit", "900") + string.Format(cue, "Mid", "Custom", "400") + "</MusicSegment></InteractiveMusic>");

                Assert.True(p.Migrate());

                const string clip = "//MusicTrack/MusicTrackSequence/ClipList/MusicClip";
                Assert.Equal(new[] { "100", "5", "-5" }, new[] { "PlayAt", "BeginTrimOffset", "EndTrimOffset" }.Select(n => p.Value(InteractiveMusic, clip + "/PropertyList/Property[@Name='" + n + "']/@Value")));
                Assert.Equal(1, p.Count(InteractiveMusic, clip + "/AudioSourceRef"));
                // Each MusicCue is read back as Name|CueType|TimeMs. Entry, Exit and Custom map to
                // 0, 1 and 2. The first cue, whose CustomName is 'Custom Cue', comes out with an
                // empty name, giving '|0|0'; the others keep Out and Mid.
                Assert.Equal(new[] { "|0|0", "Out|1|900", "Mid|2|400" }, new[] { 1, 2, 3 }.Select(i => string.Join("|", new[] { "@Name", "PropertyList/Property[@Name='CueType']/@Value", "PropertyList/Property[@Name='TimeMs']/@Value" }
                    .Select(a => p.Value(InteractiveMusic, "//MusicSegment/MusicCue[" + i + "]/" + a)))));
                Assert.Equal(0, p.Count(InteractiveMusic, "//Sequence | //Cue"));
            }
        }

        [Fact]
        public void Step48To49RemovesLfeUsageAndLfeActions()
        {
            using (TestProject p = new TestProject(48))
            {
                p.Add(Events, "<Events><Event Name='E' ID='{00000000-0000-0000-0000-000000000191}'><ChildrenList><Action Name='' ID='{00000000-0000-0000-0000-000000000192}' Type='ChangeLFE'/>" +
                    "<Action Name='' ID='{00000000-0000-0000-0000-000000000193}' Type='ResetLFE'/><Action Name='' ID='{00000000-0000-0000-0000-000000000194}' Type='Play'/></ChildrenList></Event></Events>");
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-000000000195}'><LFEUsage/></Sound></AudioObjects>");

                Assert.True(p.Migrate());

                // ChangeLFE and ResetLFE must be removed while Play stays, and the Sound's
                // LFEUsage element must be dropped.
                Assert.Equal("Play", p.Value(Events, "//Action/@Type"));
                Assert.Equal(1, p.Count(Events, "//Action"));
                Assert.Equal(0, p.Count(ActorMixer, "//LFEUsage"));
            }
        }

        [Fact]
        public void Step49To50RenamesWiiUAndItsConversionPlugin()
        {
            using (TestProject p = new TestProject(49))
            {
                p.Add(ActorMixer, "<AudioObjects><Sound Name='S' ID='{00000000-0000-0000-0000-0000000001A1}'><ExcludedPlatformList><Platform>WiiU</Platform></ExcludedPlatformList>" +
                    "<ConversionPluginInfoList><ConversionPluginInfo Platform='WiiU'><ConversionPlugin Name='' ID='{00000000-0000-0000-0000-0000000001A2}' PluginID='5'/></ConversionPluginInfo>" +
                    "<ConversionPluginInfo Platform='Windows'><ConversionPlugin Name='' ID='{00000000-0000-0000-0000-0000000001A3}' PluginID='5'/></ConversionPluginInfo></ConversionPluginInfoList></Sound></AudioObjects>");

                Assert.True(p.Migrate());

                Assert.Equal("WiiUSW", p.Value(ActorMixer, "//ExcludedPlatformList/Platform"));
                // The WiiU plugin's PluginID 5 becomes 2, while the Windows entry with the same 5
                // must stay, so the rewrite is tied to the platform.
                Assert.Equal("2", p.Value(ActorMixer, "//ConversionPluginInfo[@Platform='WiiUSW']/ConversionPlugin/@PluginID"));
                Assert.Equal("5", p.Value(ActorMixer, "//ConversionPluginInfo[@Platform='Windows']/ConversionPlugin/@PluginID"));
            }
        }

        [Fact]
        public void Step50To51WrapsWorkUnitContentsInAWorkUnit()
        {
            using (TestProject p = new TestProject(50))
            {
                const string myEvents = "Events/My Events.wwu";
                p.Add(myEvents, "<Events><Event Name='E1' ID='{00000000-0000-0000-0000-0000000001B1}'/><Event Name='E2' ID='{00000000-0000-0000-0000-0000000001B2}'/></Events>", 0, "WorkUnit", "{00000000-0000-0000-0000-0000000001B0}");

                Assert.True(p.Migrate());

                // The new WorkUnit must take its name from the file name, My Events, and its ID
                // from the GUID passed to p.Add, and it must hold both events.
                Assert.Equal(2, p.Count(myEvents, "/WwiseDocument/Events/WorkUnit[@Name='My Events' and @ID='{00000000-0000-0000-0000-0000000001B0}']/ChildrenList/Event"));
                // A single child under Events shows that the events were moved into the WorkUnit,
                // not copied.
                Assert.Equal(1, p.Count(myEvents, "/WwiseDocument/Events/*"));
                Assert.Equal(1, p.Count("P.wproj", "/WwiseDocument/ProjectInfo/Project"));
            }
        }

        [Fact]
        public void Step51To52GivesTheEnvironmentalBusAuxBussesForItsEffects()
        {
            const string env = "{00000000-0000-0000-0000-0000000001C1}";
            const string envChild = "{00000000-0000-0000-0000-0000000001C2}";
            const string master = "{00000000-0000-0000-0000-0000000001C3}";
            const string room = "{00000000-0000-0000-0000-0000000001C4}";
            // Template for a Sound routed to a bus: {0} is its name, {1} the last digit of its ID,
            // {2} an optional PropertyList and {3} the bus ID. Top routes to EnvChild; Over and
            // Follow sit in AM and route to Env, Over with OverrideOutput; Master routes to
            // Master.
            const string routed = "<Sound Name='{0}' ID='{{00000000-0000-0000-0000-0000000001D{1}}}'>{2}<BusRouting Name='B' ID='{3}'/></Sound>";
            const string overrideOutput = "<PropertyList><Property Name='OverrideOutput' Type='bool' Value='True'/></PropertyList>";
            using (TestProject p = new TestProject(51))
            {
                p.Add(MasterMixer, "<Busses><WorkUnit Name='Default Work Unit' ID='{00000000-0000-0000-0000-0000000001C0}'><ChildrenList><Bus Name='Master' ID='" + master + "'><ChildrenList>" +
                    "<Bus Name='Env' ID='" + env + "'><PropertyList><Property Name='IsEnvironmental' Type='bool' Value='True'/></PropertyList><EffectInfo><EffectRef Name='Room' ID='" + room + "'/></EffectInfo>" +
                    "<ChildrenList><Bus Name='EnvChild' ID='" + envChild + "'/></ChildrenList></Bus></ChildrenList></Bus></ChildrenList></WorkUnit></Busses>");
                // Room gives CanBeEnvironmental as an attribute, Hall in a ValueList, and Dry has
                // it False. Room and Hall are the expected aux busses, so both property forms must
                // be read.
                p.Add(Effects, "<Effects><WorkUnit Name='Default Work Unit' ID='{00000000-0000-0000-0000-0000000001C5}'><ChildrenList>" +
                    "<Effect Name='Room' ID='" + room + "' CompanyID='0' PluginID='106' PluginName='RoomVerb'><PropertyList><Property Name='CanBeEnvironmental' Type='bool' Value='True'/></PropertyList></Effect>" +
                    "<Effect Name='Hall' ID='{00000000-0000-0000-0000-0000000001C6}' CompanyID='0' PluginID='106' PluginName='RoomVerb'><PropertyList><Property Name='CanBeEnvironmental' Type='bool'><ValueList><Value>True</Value></ValueList></Property></PropertyList></Effect>" +
                    "<Effect Name='Dry' ID='{00000000-0000-0000-0000-0000000001C7}' CompanyID='0' PluginID='106' PluginName='RoomVerb'><PropertyList><Property Name='CanBeEnvironmental' Type='bool' Value='False'/></PropertyList></Effect>" +
                    "</ChildrenList></WorkUnit></Effects>");
                p.Add(ActorMixer, "<AudioObjects><WorkUnit Name='Default Work Unit' ID='{00000000-0000-0000-0000-0000000001D0}'><ChildrenList>" + string.Format(routed, "Top", 1, "", envChild) +
                    "<ActorMixer Name='AM' ID='{00000000-0000-0000-0000-0000000001D2}'><ChildrenList>" + string.Format(routed, "Over", 3, overrideOutput, env) + string.Format(routed, "Follow", 4, "", env) + "</ChildrenList></ActorMixer>" +
                    string.Format(routed, "Master", 5, "", master) + "</ChildrenList></WorkUnit></AudioObjects>");

                Assert.True(p.Migrate());

                // [1][self::Bus and @Name='Migrated'] requires the new bus to be Env's first
                // child, ahead of the existing EnvChild.
                const string migrated = "//Bus[@Name='Env']/ChildrenList/*[1][self::Bus and @Name='Migrated']/ChildrenList/AuxBus";
                Assert.Equal(new[] { "Room", "Hall" }, new[] { 1, 2 }.Select(i => p.Value(MasterMixer, migrated + "[" + i + "]/@Name")));
                Assert.Equal(2, p.Count(MasterMixer, migrated));
                // The AuxBus's EffectRef copies the effect's name, ID, CompanyID, PluginID and
                // PluginName, and adds Index 0 and Platform Linked.
                Assert.Equal(1, p.Count(MasterMixer, migrated + "/EffectInfo/EffectRef[@Name='Room' and @ID='" + room + "' and @CompanyID='0' and @PluginID='106' and @PluginName='RoomVerb' and @Index='0' and @Platform='Linked']"));
                Assert.Equal(0, p.Count(MasterMixer, "//Bus[@Name='Env']/EffectInfo"));
                const string sends = "//Sound[@Name='{0}']/PropertyList/Property[@Name='OverrideGameAuxSends' or @Name='UseGameAuxSends'][@Value='True']";
                // Count of OverrideGameAuxSends and UseGameAuxSends set to True per sound: Top (to
                // EnvChild, a child of Env) and Over (overriding its output to Env) get both;
                // Follow, without an override, and Master get none.
                Assert.Equal(new[] { 2, 2, 0, 0 }, new[] { "Top", "Over", "Follow", "Master" }.Select(n => p.Count(ActorMixer, string.Format(sends, n))));
            }
        }

        [Fact]
        public void Step52To53RenamesNgpAndItsDefaultVitaPaths()
        {
            const string path = "<Property Name='{0}' Type='string'><ValueList><Value Platform='NGP'>{1}</Value></ValueList></Property>";
            // SoundBankPaths holds GeneratedSoundBanks\NGP\ and ExternalSourcesOutputPath a custom
            // path. Only the first must be rewritten to Vita, while every NGP platform attribute
            // and exclusion becomes VitaSW.
            using (TestProject p = new TestProject(52, "<PropertyList>" + string.Format(path, "SoundBankPaths", @"GeneratedSoundBanks\NGP\") + string.Format(path, "ExternalSourcesOutputPath", @"Custom\NGP\") +
                "<Property Name='Volume' Type='Real64'><ValueList><Value Platform='NGP'>1</Value></ValueList></Property></PropertyList><ExcludedPlatformList><Platform>NGP</Platform></ExcludedPlatformList>"))
            {
                Assert.True(p.Migrate());

                Assert.Equal(@"GeneratedSoundBanks\Vita\", p.Value("P.wproj", "//Property[@Name='SoundBankPaths']/ValueList/Value[@Platform='VitaSW']"));
                Assert.Equal(@"Custom\NGP\", p.Value("P.wproj", "//Property[@Name='ExternalSourcesOutputPath']/ValueList/Value[@Platform='VitaSW']"));
                Assert.Equal("1", p.Value("P.wproj", "//Property[@Name='Volume']/ValueList/Value[@Platform='VitaSW']"));
                Assert.Equal("VitaSW", p.Value("P.wproj", "//ExcludedPlatformList/Platform"));
            }
        }

        [Fact]
        public void Step53To54SeparatesBusVolumeFromVoiceVolume()
        {
            const string master = "{00000000-0000-0000-0000-0000000001E1}";
            const string env = "{00000000-0000-0000-0000-0000000001E2}";
            const string aux = "{00000000-0000-0000-0000-0000000001E3}";
            const string volume = "<Property Name='Volume' Type='Real64' Value='-1'/>";
            const string action = "<Action Name='{0}' ID='{{00000000-0000-0000-0000-0000000001F{1}}}' Type='{2}'{3}>{4}</Action>";
            const string target = "<ElementList><Element ID='{{00000000-0000-0000-0000-0000000001F{0}}}'><ObjectRef Name='B' ID='{1}'/></Element></ElementList>";
            using (TestProject p = new TestProject(53))
            {
                p.Add(MasterMixer, "<Busses><WorkUnit Name='Default Work Unit' ID='{00000000-0000-0000-0000-0000000001E0}'><ChildrenList><Bus Name='Master' ID='" + master + "'><PropertyList>" + volume + "</PropertyList><ChildrenList>" +
                    "<Bus Name='Env' ID='" + env + "'><PropertyList><Property Name='IsEnvironmental' Type='bool' Value='True'/>" + volume + "</PropertyList></Bus>" +
                    "<AuxBus Name='Aux' ID='" + aux + "'><PropertyList>" + volume + "</PropertyList></AuxBus></ChildrenList>" +
                    "<DuckingList><DuckItem><BusRef Name='Env' ID='" + env + "'/><DuckingParam/></DuckItem><DuckItem><BusRef Name='Aux' ID='" + aux + "'/><DuckingParam/></DuckItem></DuckingList>" +
                    "</Bus></ChildrenList></WorkUnit></Busses>");
                p.Add(Events, "<Events><WorkUnit Name='Default Work Unit' ID='{00000000-0000-0000-0000-0000000001F0}'><ChildrenList><Event Name='E' ID='{00000000-0000-0000-0000-0000000001FF}'><ChildrenList>" +
                    string.Format(action, "Set Volume", 1, "SetVolume", "", string.Format(target, "A", master)) + string.Format(action, "Reset Volume", 2, "ResetVolume", "", string.Format(target, "B", env)) +
                    string.Format(action, "Reset Volume All", 3, "ResetVolumeAll", " ShortID='3'", "") + string.Format(action, "Reset Volume All Except", 4, "ResetVolumeAllExcept", " Global='false'", "") +
                    "</ChildrenList></Event></ChildrenList></WorkUnit></Events>");

                Assert.True(p.Migrate());

                // Master and the AuxBus must get BusVolume, while the environmental bus Env keeps
                // Volume.
                Assert.Equal(new[] { "BusVolume", "Volume", "BusVolume" }, new[] { "Bus[@Name='Master']", "Bus[@Name='Env']", "AuxBus" }.Select(b => p.Value(MasterMixer, "//" + b + "/PropertyList/Property[@Value='-1']/@Name")));
                // Ducking follows the target bus: the item for Env targets Volume, and the one for
                // Aux targets BusVolume.
                Assert.Equal(new[] { "Volume", "BusVolume" }, new[] { 1, 2 }.Select(i => p.Value(MasterMixer, "//DuckItem[" + i + "]/DuckingParam/TargetProp")));
                // SetVolume on Master becomes 'Set Bus Volume' of type ChangeBusVolume, and
                // ResetVolume on Env is unchanged. ResetVolumeAll stays and gains a copy, 'Reset
                // Bus Volume All', right after it. ResetVolumeAllExcept, with Global='false', gets
                // no copy. So four actions become five.
                Assert.Equal(new[] { "Set Bus Volume:ChangeBusVolume", "Reset Volume:ResetVolume", "Reset Volume All:ResetVolumeAll", "Reset Bus Volume All:ResetBusVolumeAll", "Reset Volume All Except:ResetVolumeAllExcept" },
                    new[] { 1, 2, 3, 4, 5 }.Select(i => p.Value(Events, "//Action[" + i + "]/@Name") + ":" + p.Value(Events, "//Action[" + i + "]/@Type")));
                Assert.Equal(5, p.Count(Events, "//Action"));
                // All five IDs are distinct, so the copy has a new GUID. Its ShortID must be the
                // hash of that GUID, not the original's 3.
                Assert.Equal(5, new[] { 1, 2, 3, 4, 5 }.Select(i => p.Value(Events, "//Action[" + i + "]/@ID")).Distinct().Count());
                string copyId = p.Value(Events, "//Action[4]/@ID");
                Assert.Equal(ShortIDGenerator.Compute(new Guid(copyId)).ToString(), p.Value(Events, "//Action[4]/@ShortID"));
            }
        }

        [Fact]
        public void Step55To56MovesArgumentsIntoStatesAndSwitchesIntoEntries()
        {
            const string group = "{00000000-0000-0000-0000-000000000201}";
            // Grouping template: {0} is the switch name, and {1} completes the switch and child
            // IDs, so Calm pairs with Seg1 and Tense with Seg2.
            const string grouping = "<Grouping><SwitchRef Name='{0}' ID='{{00000000-0000-0000-0000-00000000021{1}}}'/><ChildRef Name='Seg{1}' ID='{{00000000-0000-0000-0000-00000000022{1}}}'/></Grouping>";
            const string workUnit = "<{0}><WorkUnit Name='{1}' ID='{{00000000-0000-0000-0000-00000000023{2}}}' PersistMode='{3}'><ChildrenList>{4}</ChildrenList></WorkUnit></{0}>";
            using (TestProject p = new TestProject(55))
            {
                p.Add(InteractiveMusic, "<InteractiveMusic><WorkUnit Name='Default Work Unit' ID='{00000000-0000-0000-0000-000000000200}'><ChildrenList><MusicSwitchContainer Name='MSC' ID='{00000000-0000-0000-0000-000000000202}'>" +
                    "<GroupingInfo><GroupRef Name='Mood' ID='" + group + "'/><DefaultSwitchRef Name='Calm' ID='{00000000-0000-0000-0000-000000000211}'/><GroupingList>" + string.Format(grouping, "Calm", 1) + string.Format(grouping, "Tense", 2) +
                    "</GroupingList></GroupingInfo></MusicSwitchContainer></ChildrenList></WorkUnit></InteractiveMusic>");
                p.Add(States, string.Format(workUnit, "States", "Default Work Unit", 0, "Standalone", ""));
                // Mood shares its ID with the container's GroupRef, and its values share the
                // switch IDs, so the expected ArgumentRef and StateGroup keep these IDs. The
                // nested WorkUnit here references the second file.
                string arguments = p.Add("Arguments/Default Work Unit.wwu", string.Format(workUnit, "Arguments", "Default Work Unit", 1, "Standalone",
                    "<Argument Name='Mood' ID='" + group + "'><ChildrenList><ArgumentValue Name='Calm' ID='{00000000-0000-0000-0000-000000000211}'/><ArgumentValue Name='Tense' ID='{00000000-0000-0000-0000-000000000212}'/></ChildrenList></Argument>" +
                    "<Folder Name='F' ID='{00000000-0000-0000-0000-000000000203}'><ChildrenList><Argument Name='Speed' ID='{00000000-0000-0000-0000-000000000204}'/></ChildrenList></Folder>" +
                    "<WorkUnit Name='Nested' ID='{00000000-0000-0000-0000-000000000232}' PersistMode='Reference'/>"));
                string nested = p.Add("Arguments/Nested.wwu", string.Format(workUnit, "Arguments", "Nested", 2, "Nested", "<Argument Name='Size' ID='{00000000-0000-0000-0000-000000000205}'/>"));

                Assert.True(p.Migrate());

                const string msc = "//MusicSwitchContainer[@Name='MSC']";
                Assert.Equal(0, p.Count(InteractiveMusic, msc + "/GroupingInfo"));
                Assert.Equal(1, p.Count(InteractiveMusic, msc + "/ArgumentList/ArgumentRef[@Name='Mood' and @ID='" + group + "']"));
                // The first two entries follow the grouping order. The third pairs the group Mood
                // with Seg1, the child of the default switch Calm.
                Assert.Equal(new[] { "Calm:Seg1", "Tense:Seg2", "Mood:Seg1" }, new[] { 1, 2, 3 }.Select(i => p.Value(InteractiveMusic, msc + "/EntryList/Entry[" + i + "]/Path/PathElementRef/@Name") + ":" +
                    p.Value(InteractiveMusic, msc + "/EntryList/Entry[" + i + "]/AudioNodeInfo/AudioNodeRef[@Platform='Linked']/@Name")));
                Assert.Equal(3, p.Count(InteractiveMusic, msc + "/EntryList/Entry"));

                // Arguments must land in a 'Migrated Arguments' folder of the States work unit:
                // Mood as a StateGroup with states Calm and Tense, folder F keeping Speed, and the
                // referenced Nested work unit turned into a folder holding Size.
                const string folder = "/WwiseDocument/States/WorkUnit/ChildrenList/Folder[@Name='Migrated Arguments']/ChildrenList";
                Assert.Equal(new[] { "Calm", "Tense" }, new[] { 1, 2 }.Select(i => p.Value(States, folder + "/StateGroup[@Name='Mood' and @ID='" + group + "']/ChildrenList/State[" + i + "]/@Name")));
                Assert.Equal(1, p.Count(States, folder + "/Folder[@Name='F']/ChildrenList/StateGroup[@Name='Speed']"));
                Assert.Equal(1, p.Count(States, folder + "/Folder[@Name='Nested']/ChildrenList/StateGroup[@Name='Size']"));
                // Both argument work units must be reported deleted. DeletedFiles is sorted
                // ordinally, so the arguments path comes before nested, because 'Default Work
                // Unit' sorts before 'Nested'.
                Assert.Equal(new[] { arguments, nested }, p.DeletedFiles.OrderBy(f => f, StringComparer.Ordinal));
            }
        }
    }
}
