/*
 * Tests the .slf CSV round trip of CsvReadWrite. Play state, MIDI settings and a two-bar grid are
 * saved to a temporary file and then read back into fresh objects. One test checks that reading
 * fills the caller's own objects with equal values. The other checks that a file with one bad row,
 * or no file at all, makes ReadSlfCsv return false and change nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataGuitarist;
using Xunit;

namespace DataGuitarist.Tests
{
    public class CsvReadWriteTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new GUID name, so tests running at the same time never share a
        /// file.
        /// </summary>
        private readonly string m_sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".slf");

        public void Dispose()
        {
            File.Delete(m_sFile);
        }

        // Two bars as SetAllBeatTickCount(4, 2) leaves them, the second then set to 3 beats of 3 ticks
        // as SetBarBeatTickCount leaves it.
        private static List<FretItem> MakeSequence()
        {
            List<FretItem> l_cList = new List<FretItem>();
            // Each bar takes 48 rows, 12 per beat, even the second bar, whose BeatCount is 3.
            for (int l_iTick = 0; l_iTick < 96; l_iTick++)
            {
                bool l_bSecondBar = 48 <= l_iTick;
                // The beat number comes from the row: row 52 gives 1 + 52 / 12 % 4 = 1 + 4 % 4 =
                // 1, the first beat of bar 2.
                int l_iBeat = 1 + l_iTick / 12 % 4;
                FretItem l_cItem = new FretItem { m_iTick = l_iTick % 12 };
                if (0 == l_iTick % 12)
                {
                    l_cItem.m_iBeat = l_iBeat;
                }
                // Bar, beat count and tick count are set only on the first row of each bar, rows 0
                // and 48.
                if (0 == l_iTick % 48)
                {
                    l_cItem.m_iBar = 1 + l_iTick / 48;
                    l_cItem.m_iBeatCount = l_bSecondBar ? 3 : 4;
                    l_cItem.m_iTickCount = l_bSecondBar ? 3 : 2;
                }
                if (l_bSecondBar)
                {
                    // With 3 ticks per beat, every fourth row of a beat gets 0 and the others get
                    // 1; rows of the fourth beat, which lies beyond the 3-beat bar, get 2, so row
                    // 84 (beat 4) gets 2.
                    l_cItem.m_iTickPlayStatus = (3 < l_iBeat) ? 2 : (0 == l_iTick % 4 ? 0 : 1);
                }
                else
                {
                    // With 2 ticks per beat, every sixth row gets 0, which is rows 0 and 6 of each
                    // beat.
                    l_cItem.m_iTickPlayStatus = (0 == l_iTick % 6) ? 0 : 1;
                }
                l_cList.Add(l_cItem);
            }
            l_cList[0].m_sStroke = "D3";
            l_cList[0].m_sSt0Pick = "9";
            l_cList[0].m_sSt0Fret = "3";
            l_cList[6].m_sSt2Pick = "M";
            l_cList[6].m_sSt5Fret = "H5";
            // A comma and double quotes inside cells check that CSV quoting survives the round
            // trip.
            l_cList[52].m_sStroke = "U,2";
            l_cList[52].m_sSt4Pick = "say \"5\"";
            l_cList[52].m_sSt3Fret = "S12";
            return l_cList;
        }

        private static string Describe(FretItem in_cItem)
        {
            // Builds one string per row from all its fields and each pick/fret pair, so rows can
            // be compared by value.
            return string.Join("|", new object[] { in_cItem.m_iBar, in_cItem.m_iBeat, in_cItem.m_iTick, in_cItem.m_iBeatCount, in_cItem.m_iTickCount, in_cItem.m_iTempo10Times, in_cItem.m_iTickPlayStatus, in_cItem.m_sStroke }
                .Concat(in_cItem.m_sFretPick.Select(l_cPick => l_cPick.m_sPick + "/" + l_cPick.m_sFret)));
        }

        private static string Describe(CPlayStateData in_cPlayState, CMidiSetting in_cSetting)
        {
            // Joins every saved setting, with arrays as comma lists, into one string for comparing
            // by value.
            return string.Join("|", new object[]
            {
                in_cPlayState.m_cTempo.m_iValue10Times, in_cPlayState.m_LoopStatus.m_bLoop, in_cPlayState.m_LoopStatus.m_iStartIndex, in_cPlayState.m_LoopStatus.m_iEndIndex,
                string.Join(",", in_cSetting.m_cStringMidiChannel.m_bChannel), string.Join(",", in_cSetting.m_cOpenNoteNumber.m_bDefNum),
                string.Join(",", in_cSetting.m_cNumberVelocity.m_iVelocity), in_cSetting.m_cPitchOutType.m_bPitchOutType,
                in_cSetting.m_cProgramChange.m_iControlChangeMSB, in_cSetting.m_cProgramChange.m_iControlChangeLSB, in_cSetting.m_cProgramChange.m_iProgramChangeNo,
                in_cSetting.m_cSendAtStartPlay.m_bSend, in_cSetting.m_cLookaheadBeatCount.m_iCount,
                in_cSetting.m_cStringIntervalSetting.m_iDefaultNo, in_cSetting.m_cStringIntervalSetting.m_iSpread, in_cSetting.m_cUnpickedTick.m_iTickCount,
            });
        }

        private void SaveChangedPart(out CPlayStateData out_cPlayState, out CMidiSetting out_cSetting, out List<FretItem> out_cList)
        {
            out_cPlayState = new CPlayStateData();
            // The tempo 1500, the channels, the open notes and the pitch type differ from the
            // defaults that PlayDataTests checks, so a reader that skipped them would fail the
            // comparison.
            out_cPlayState.m_cTempo.m_iValue10TimesForValueSetOnly = 1500;
            out_cPlayState.m_LoopStatus.m_bLoop = true;
            out_cPlayState.m_LoopStatus.m_iStartIndex = 0;
            out_cPlayState.m_LoopStatus.m_iEndIndex = 1;
            out_cSetting = new CMidiSetting();
            new byte[] { 5, 4, 3, 2, 1, 9 }.CopyTo(out_cSetting.m_cStringMidiChannel.m_bChannel, 0);
            new byte[] { 88, 83, 79, 74, 69, 64 }.CopyTo(out_cSetting.m_cOpenNoteNumber.m_bDefNum, 0);
            new int[] { 10, 20, 30, 40, 50, 60, 70, 80, 90 }.CopyTo(out_cSetting.m_cNumberVelocity.m_iVelocity, 0);
            out_cSetting.m_cPitchOutType.m_bPitchOutType = EPitchOutType.PHLegato6Channel;
            out_cSetting.m_cProgramChange.m_iControlChangeMSB = 8;
            out_cSetting.m_cProgramChange.m_iControlChangeLSB = 1;
            out_cSetting.m_cProgramChange.m_iProgramChangeNo = 30;
            out_cSetting.m_cSendAtStartPlay.m_bSend = true;
            out_cSetting.m_cLookaheadBeatCount.m_iCount = 4;
            out_cSetting.m_cStringIntervalSetting.m_iDefaultNo = 7;
            out_cSetting.m_cStringIntervalSetting.m_iSpread = 3;
            out_cSetting.m_cUnpickedTick.m_iTickCount = 80;
            out_cList = MakeSequence();
            Assert.True(new CsvReadWrite().SaveSlfCsv(m_sFile, out_cPlayState, ref out_cSetting, out_cList));
        }

        [Fact]
        public void RoundTripFillsTheObjectsInPlace()
        {
            CPlayStateData l_cSavedState;
            CMidiSetting l_cSavedSetting;
            List<FretItem> l_cSavedList;
            SaveChangedPart(out l_cSavedState, out l_cSavedSetting, out l_cSavedList);

            CPlayStateData l_cPlayState = new CPlayStateData();
            CMidiSetting l_cSetting = new CMidiSetting();
            List<FretItem> l_cList = Enumerable.Range(0, 96).Select(l_iTick => new FretItem()).ToList();
            // These references are kept to check below that ReadSlfCsv fills these objects instead
            // of replacing them, down to the tempo object and the first row.
            CPlayStateData l_cStateBefore = l_cPlayState;
            CTempo l_cTempoBefore = l_cPlayState.m_cTempo;
            CMidiSetting l_cSettingBefore = l_cSetting;
            List<FretItem> l_cListBefore = l_cList;
            FretItem l_cFirstBefore = l_cList[0];

            Assert.True(new CsvReadWrite().ReadSlfCsv(m_sFile, ref l_cPlayState, ref l_cSetting, ref l_cList));

            Assert.Same(l_cStateBefore, l_cPlayState);
            Assert.Same(l_cTempoBefore, l_cPlayState.m_cTempo);
            Assert.Same(l_cSettingBefore, l_cSetting);
            Assert.Same(l_cListBefore, l_cList);
            Assert.Same(l_cFirstBefore, l_cList[0]);
            Assert.Equal(Describe(l_cSavedState, l_cSavedSetting), Describe(l_cPlayState, l_cSetting));
            Assert.Equal(l_cSavedList.Select(Describe), l_cList.Select(Describe));
        }

        [Fact]
        public void MalformedOrMissingFileChangesNothing()
        {
            CPlayStateData l_cSavedState;
            CMidiSetting l_cSavedSetting;
            List<FretItem> l_cSavedList;
            SaveChangedPart(out l_cSavedState, out l_cSavedSetting, out l_cSavedList);
            // Only the last tick row is broken, so every row before it parses.
            string[] l_sLines = File.ReadAllLines(m_sFile);
            // Only this one cell is spoiled, and the test needs ReadSlfCsv to reject the whole
            // file because of it.
            string[] l_sLastRow = l_sLines[l_sLines.Length - 1].Split(',');
            l_sLastRow[6] = "x";
            l_sLines[l_sLines.Length - 1] = string.Join(",", l_sLastRow);
            File.WriteAllLines(m_sFile, l_sLines);

            CPlayStateData l_cPlayState = new CPlayStateData();
            CMidiSetting l_cSetting = new CMidiSetting();
            List<FretItem> l_cList = Enumerable.Range(0, 3).Select(l_iTick => new FretItem()).ToList();
            string l_sStateBefore = Describe(l_cPlayState, l_cSetting);
            string[] l_sListBefore = l_cList.Select(Describe).ToArray();
            CsvReadWrite l_cCsv = new CsvReadWrite();

            // Both reads must be all-or-nothing: the rows before the broken one would parse, yet
            // none of them may reach the objects.
            Assert.False(l_cCsv.ReadSlfCsv(m_sFile, ref l_cPlayState, ref l_cSetting, ref l_cList));
            Assert.False(l_cCsv.ReadSlfCsv(m_sFile + ".missing", ref l_cPlayState, ref l_cSetting, ref l_cList));

            // Equal descriptions before and after show that neither failed read changed the state,
            // the settings or the rows.
            Assert.Equal(l_sStateBefore, Describe(l_cPlayState, l_cSetting));
            Assert.Equal(l_sListBefore, l_cList.Select(Describe));
        }
    }
}
