/*
 * Tests three behaviours of the play data: a FretItem string cell and its m_sFretPick entry hold
 * one value, a tempo set from code notifies and recomputes the tick interval, and each setting's
 * init restores its default.
 */
using System.Collections.Generic;
using DataGuitarist;
using Xunit;

namespace DataGuitarist.Tests
{
    public class PlayDataTests
    {
        [Fact]
        public void GridCellAndStringCellAreOneValueAndNotify()
        {
            FretItem l_cItem = new FretItem();
            List<string> l_sChanged = new List<string>();
            l_cItem.PropertyChanged += (a_cSender, a_cArgs) => l_sChanged.Add(a_cArgs.PropertyName);

            // As datagrid_Paste writes a cell, readFret reads the string's entry.
            l_cItem.m_sSt2Fret = "H5";
            l_cItem.m_sSt4Pick = "7";
            l_cItem.m_sFretPick[1].m_sFret = "3";

            Assert.Equal("H5", l_cItem.m_sFretPick[2].m_sFret);
            Assert.Equal("7", l_cItem.m_sFretPick[4].m_sPick);
            Assert.Equal("3", l_cItem.m_sSt1Fret);
            // A cell that was never written reads as an empty string.
            Assert.Equal("", l_cItem.m_sFretPick[3].m_sPick);
            Assert.Equal(new[] { "m_sSt2Fret", "m_sSt4Pick" }, l_sChanged);
        }

        [Fact]
        public void TempoSetFromCodeNotifiesAndSetsTheTickInterval()
        {
            CTempo l_cTempo = new CPlayStateData().m_cTempo;
            List<string> l_sChanged = new List<string>();
            l_cTempo.PropertyChanged += (a_cSender, a_cArgs) => l_sChanged.Add(a_cArgs.PropertyName);

            // The default is 120.0 BPM: one beat is 500 ms, so a grid tick is 500 / 12 = 41.67 ms,
            // which equals 50000 / 1200.
            Assert.Equal(1200, l_cTempo.m_iValue10Times);
            Assert.Equal(50000f / 1200, l_cTempo.m_fInterval);

            // 60.0 BPM: one beat is 1000 ms, one of its 12 grid ticks 83.3 ms.
            l_cTempo.m_iValue10TimesForValueSetOnly = 600;

            Assert.Equal(600, l_cTempo.m_iValue10Times);
            Assert.Equal(1000f / 12, l_cTempo.m_fInterval, 3);
            // Only m_iValue10Times is announced, not the set-only property and not m_fInterval.
            Assert.Equal(new[] { "m_iValue10Times" }, l_sChanged);
        }

        [Fact]
        public void InitRestoresEachSettingsDefault()
        {
            CMidiSetting l_cSetting = new CMidiSetting();
            // Each setting is first moved away from its default, so each init has something to
            // undo.
            l_cSetting.m_cStringMidiChannel.m_bChannel[3] = 9;
            l_cSetting.m_cOpenNoteNumber.m_bDefNum[0] = 88;
            l_cSetting.m_cNumberVelocity.m_iVelocity[8] = 1;
            l_cSetting.m_cPitchOutType.m_bPitchOutType = EPitchOutType.PHLegato1Channel;
            l_cSetting.m_cSendAtStartPlay.m_bSend = true;
            l_cSetting.m_cLookaheadBeatCount.m_iCount = 4;

            // As BtNew does through InitMideSetting.
            l_cSetting.m_cStringMidiChannel.init();
            l_cSetting.m_cOpenNoteNumber.init();
            l_cSetting.m_cNumberVelocity.init();
            l_cSetting.m_cPitchOutType.init();
            l_cSetting.m_cSendAtStartPlay.init();
            l_cSetting.m_cLookaheadBeatCount.init();

            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5 }, l_cSetting.m_cStringMidiChannel.m_bChannel);
            Assert.Equal(new byte[] { 64, 59, 55, 50, 45, 40 }, l_cSetting.m_cOpenNoteNumber.m_bDefNum);
            Assert.Equal(127, l_cSetting.m_cNumberVelocity.m_iVelocity[8]);
            Assert.Equal(EPitchOutType.PitchBend, l_cSetting.m_cPitchOutType.m_bPitchOutType);
            Assert.False(l_cSetting.m_cSendAtStartPlay.m_bSend);
            // A beat has 12 grid ticks, so the look-ahead in ticks is the beat count times 12.
            Assert.Equal(l_cSetting.m_cLookaheadBeatCount.m_iCount * 12, l_cSetting.m_cLookaheadBeatCount.m_iCountTick);
        }
    }
}
