/*
 * Saves and loads the stroke list as UTF-8 CSV text, moving data between it and CPlayStateData,
 * CMidiSetting and the FretItem list. Saving builds every row in a StringBuilder through AppendRow
 * and writes the file in a single call. Loading reads all rows with TextFieldParser, consumes the
 * named header rows in a fixed order through GetFields and GetInts, and parses the tick rows; only
 * then does it copy the results into the caller's objects. Both public methods catch every
 * exception and return false, so callers see only a success flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace DataGuitarist
{
    /// <summary>
    /// ストロークリストファイル(.slf)の読み書き
    /// CSVテキスト：テンポ、ループ、MIDI設定の各行のあと、Tickごとに
    /// 小節,拍,Tick,拍数,Tick数,テンポ,演奏状態,ストローク,ピック1-6,フレット1-6 の行
    /// </summary>
    public class CsvReadWrite
    {
        private const string msc_sFileType = "DataGuitarist Stroke List";
        private const int msc_iTickColumnCount = 20;

        /// <summary>
        /// The row order written here must match the order ReadSlfCsv reads, because the reader
        /// checks each row's name at its position.
        /// </summary>
        public bool SaveSlfCsv(string in_sFileName, CPlayStateData in_cPlayState, ref CMidiSetting ref_cMidiSetting, List<FretItem> in_cFretList)
        {
            try
            {
                StringBuilder l_cText = new StringBuilder();
                CMidiSetting l_cSetting = ref_cMidiSetting;
                AppendRow(l_cText, msc_sFileType, in_cPlayState.m_sFileVersion);
                AppendRow(l_cText, "Tempo", in_cPlayState.m_cTempo.m_iValue10Times);
                AppendRow(l_cText, "Loop", in_cPlayState.m_LoopStatus.m_bLoop, in_cPlayState.m_LoopStatus.m_iStartIndex, in_cPlayState.m_LoopStatus.m_iEndIndex);
                AppendRow(l_cText, new object[] { "StringMidiChannel" }.Concat(l_cSetting.m_cStringMidiChannel.m_bChannel.Cast<object>()).ToArray());
                AppendRow(l_cText, new object[] { "OpenNoteNumber" }.Concat(l_cSetting.m_cOpenNoteNumber.m_bDefNum.Cast<object>()).ToArray());
                AppendRow(l_cText, new object[] { "NumberVelocity" }.Concat(l_cSetting.m_cNumberVelocity.m_iVelocity.Cast<object>()).ToArray());
                // The enum is written by name, such as PitchBend, and ReadSlfCsv turns it back
                // with Enum.Parse. Renaming an EPitchOutType member therefore breaks older files,
                // while reordering the members does not.
                AppendRow(l_cText, "PitchOutType", l_cSetting.m_cPitchOutType.m_bPitchOutType);
                AppendRow(l_cText, "ProgramChange", l_cSetting.m_cProgramChange.m_iControlChangeMSB, l_cSetting.m_cProgramChange.m_iControlChangeLSB, l_cSetting.m_cProgramChange.m_iProgramChangeNo);
                // Booleans are written as True or False and read back with bool.Parse.
                AppendRow(l_cText, "SendAtStartPlay", l_cSetting.m_cSendAtStartPlay.m_bSend);
                AppendRow(l_cText, "LookaheadBeatCount", l_cSetting.m_cLookaheadBeatCount.m_iCount);
                AppendRow(l_cText, "StringInterval", l_cSetting.m_cStringIntervalSetting.m_iDefaultNo, l_cSetting.m_cStringIntervalSetting.m_iSpread);
                AppendRow(l_cText, "UnpickedTick", l_cSetting.m_cUnpickedTick.m_iTickCount);
                // The count lets the reader check that exactly this many tick rows follow.
                AppendRow(l_cText, "Ticks", in_cFretList.Count);
                foreach (FretItem l_cItem in in_cFretList)
                {
                    // Each tick row has 8 fixed fields, then the six pick strings, then the six
                    // fret strings: 8 + 6 + 6 = 20, which is msc_iTickColumnCount.
                    AppendRow(l_cText, new object[] { l_cItem.m_iBar, l_cItem.m_iBeat, l_cItem.m_iTick, l_cItem.m_iBeatCount, l_cItem.m_iTickCount, l_cItem.m_iTempo10Times, l_cItem.m_iTickPlayStatus, l_cItem.m_sStroke }
                        .Concat(l_cItem.m_sFretPick.Select(l_cFretPick => l_cFretPick.m_sPick))
                        .Concat(l_cItem.m_sFretPick.Select(l_cFretPick => l_cFretPick.m_sFret)).ToArray());
                }
                // Nothing is written until all rows are built, so an exception while building the
                // rows leaves the file untouched.
                File.WriteAllText(in_sFileName, l_cText.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 読み込んだ値を、渡されたオブジェクトにそのまま入れる（画面がバインドしているので作り直さない）
        /// ファイルがない・形式が違う時は何も変えずにfalse
        /// </summary>
        public bool ReadSlfCsv(string in_sFileName, ref CPlayStateData ref_cPlayState, ref CMidiSetting ref_cMidiSetting, ref List<FretItem> ref_cFretList)
        {
            try
            {
                List<string[]> l_cRows = new List<string[]>();
                // HasFieldsEnclosedInQuotes lets the quoted values from AppendRow contain commas
                // and doubled quotes. TrimWhiteSpace is off so that pick and fret strings keep
                // their spaces.
                using (TextFieldParser l_cParser = new TextFieldParser(in_sFileName, Encoding.UTF8))
                {
                    l_cParser.SetDelimiters(",");
                    l_cParser.HasFieldsEnclosedInQuotes = true;
                    l_cParser.TrimWhiteSpace = false;
                    while (!l_cParser.EndOfData)
                    {
                        l_cRows.Add(l_cParser.ReadFields());
                    }
                }

                // 全て解析してから反映する
                int l_iRow = 0;
                // The file-type row must be present with exactly one value, but the returned
                // version value is discarded and not compared.
                GetFields(l_cRows, ref l_iRow, msc_sFileType, 1);
                int l_iTempo = GetInts(l_cRows, ref l_iRow, "Tempo", 1)[0];
                string[] l_sLoop = GetFields(l_cRows, ref l_iRow, "Loop", 3);
                bool l_bLoop = bool.Parse(l_sLoop[0]);
                int l_iLoopStart = int.Parse(l_sLoop[1]);
                int l_iLoopEnd = int.Parse(l_sLoop[2]);
                // checked makes a value outside 0-255 throw OverflowException, which the catch
                // turns into false before anything is applied.
                byte[] l_bChannel = GetInts(l_cRows, ref l_iRow, "StringMidiChannel", 6).Select(l_iValue => checked((byte)l_iValue)).ToArray();
                byte[] l_bDefNum = GetInts(l_cRows, ref l_iRow, "OpenNoteNumber", 6).Select(l_iValue => checked((byte)l_iValue)).ToArray();
                int[] l_iVelocity = GetInts(l_cRows, ref l_iRow, "NumberVelocity", 9);
                EPitchOutType l_ePitchOutType = Enum.Parse<EPitchOutType>(GetFields(l_cRows, ref l_iRow, "PitchOutType", 1)[0]);
                int[] l_iProgramChange = GetInts(l_cRows, ref l_iRow, "ProgramChange", 3);
                bool l_bSend = bool.Parse(GetFields(l_cRows, ref l_iRow, "SendAtStartPlay", 1)[0]);
                int l_iLookahead = GetInts(l_cRows, ref l_iRow, "LookaheadBeatCount", 1)[0];
                int[] l_iStringInterval = GetInts(l_cRows, ref l_iRow, "StringInterval", 2);
                int l_iUnpickedTick = GetInts(l_cRows, ref l_iRow, "UnpickedTick", 1)[0];
                int l_iTickCount = GetInts(l_cRows, ref l_iRow, "Ticks", 1)[0];
                // Every row after the header must be a tick row; for example, Ticks,3 followed by
                // four rows returns false.
                if (l_cRows.Count - l_iRow != l_iTickCount)
                {
                    return false;
                }
                List<FretItem> l_cReadList = new List<FretItem>();
                for (; l_iRow < l_cRows.Count; l_iRow++)
                {
                    string[] l_sFields = l_cRows[l_iRow];
                    // A row with any other field count is rejected before parsing, so the fixed
                    // indexes below stay within 0-19.
                    if (msc_iTickColumnCount != l_sFields.Length)
                    {
                        return false;
                    }
                    FretItem l_cItem = new FretItem();
                    l_cItem.m_iBar = int.Parse(l_sFields[0]);
                    l_cItem.m_iBeat = int.Parse(l_sFields[1]);
                    l_cItem.m_iTick = int.Parse(l_sFields[2]);
                    l_cItem.m_iBeatCount = int.Parse(l_sFields[3]);
                    l_cItem.m_iTickCount = int.Parse(l_sFields[4]);
                    l_cItem.m_iTempo10Times = int.Parse(l_sFields[5]);
                    l_cItem.m_iTickPlayStatus = int.Parse(l_sFields[6]);
                    l_cItem.m_sStroke = l_sFields[7];
                    for (int l_iStringNo = 0; l_iStringNo < 6; l_iStringNo++)
                    {
                        // Picks are in fields 8-13 and frets in fields 14-19, string 0 first,
                        // matching the order SaveSlfCsv writes.
                        l_cItem.m_sFretPick[l_iStringNo].m_sPick = l_sFields[8 + l_iStringNo];
                        l_cItem.m_sFretPick[l_iStringNo].m_sFret = l_sFields[14 + l_iStringNo];
                    }
                    l_cReadList.Add(l_cItem);
                }

                // 反映
                CPlayStateData l_cPlayState = ref_cPlayState;
                CMidiSetting l_cSetting = ref_cMidiSetting;
                // Goes through the setter-only property so that the bound tempo display is
                // notified.
                l_cPlayState.m_cTempo.m_iValue10TimesForValueSetOnly = l_iTempo;
                l_cPlayState.m_LoopStatus.m_bLoop = l_bLoop;
                l_cPlayState.m_LoopStatus.m_iStartIndex = l_iLoopStart;
                l_cPlayState.m_LoopStatus.m_iEndIndex = l_iLoopEnd;
                // CopyTo writes into the existing arrays; the parsed arrays have exactly 6, 6 and
                // 9 elements because GetFields enforced those counts.
                l_bChannel.CopyTo(l_cSetting.m_cStringMidiChannel.m_bChannel, 0);
                l_bDefNum.CopyTo(l_cSetting.m_cOpenNoteNumber.m_bDefNum, 0);
                l_iVelocity.CopyTo(l_cSetting.m_cNumberVelocity.m_iVelocity, 0);
                l_cSetting.m_cPitchOutType.m_bPitchOutType = l_ePitchOutType;
                l_cSetting.m_cProgramChange.m_iControlChangeMSB = l_iProgramChange[0];
                l_cSetting.m_cProgramChange.m_iControlChangeLSB = l_iProgramChange[1];
                l_cSetting.m_cProgramChange.m_iProgramChangeNo = l_iProgramChange[2];
                l_cSetting.m_cSendAtStartPlay.m_bSend = l_bSend;
                l_cSetting.m_cLookaheadBeatCount.m_iCount = l_iLookahead;
                l_cSetting.m_cStringIntervalSetting.m_iDefaultNo = l_iStringInterval[0];
                l_cSetting.m_cStringIntervalSetting.m_iSpread = l_iStringInterval[1];
                l_cSetting.m_cUnpickedTick.m_iTickCount = l_iUnpickedTick;

                // 既存のTickは中身を入れ替え、足りない分は追加、余る分は削除する
                List<FretItem> l_cFretList = ref_cFretList;
                // Reuses the existing FretItem objects so references to them stay valid. For
                // example, with 10 existing items and 6 read, it copies 6 and removes 4; with 3
                // existing and 5 read, it copies 3 and appends 2.
                for (int l_iTick = 0; l_iTick < l_cReadList.Count; l_iTick++)
                {
                    if (l_iTick < l_cFretList.Count)
                    {
                        CopyFretItem(l_cReadList[l_iTick], l_cFretList[l_iTick]);
                    }
                    else
                    {
                        l_cFretList.Add(l_cReadList[l_iTick]);
                    }
                }
                // After the loop the list has at least l_cReadList.Count items, so the count
                // passed here is never negative; it is 0 when the lengths already match.
                l_cFretList.RemoveRange(l_cReadList.Count, l_cFretList.Count - l_cReadList.Count);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Pick and fret strings go straight into m_sFretPick, so among the copied values only
        /// m_sStroke raises a change notification.
        /// </summary>
        private static void CopyFretItem(FretItem in_cSource, FretItem out_cTarget)
        {
            out_cTarget.m_iBar = in_cSource.m_iBar;
            out_cTarget.m_iBeat = in_cSource.m_iBeat;
            out_cTarget.m_iTick = in_cSource.m_iTick;
            out_cTarget.m_iBeatCount = in_cSource.m_iBeatCount;
            out_cTarget.m_iTickCount = in_cSource.m_iTickCount;
            out_cTarget.m_iTempo10Times = in_cSource.m_iTempo10Times;
            out_cTarget.m_iTickPlayStatus = in_cSource.m_iTickPlayStatus;
            out_cTarget.m_sStroke = in_cSource.m_sStroke;
            for (int l_iStringNo = 0; l_iStringNo < 6; l_iStringNo++)
            {
                out_cTarget.m_sFretPick[l_iStringNo].m_sPick = in_cSource.m_sFretPick[l_iStringNo].m_sPick;
                out_cTarget.m_sFretPick[l_iStringNo].m_sFret = in_cSource.m_sFretPick[l_iStringNo].m_sFret;
            }
        }

        /// <summary>
        /// 名前付きの行の値を取り出す（名前か値の数が違えば FormatException）
        /// </summary>
        private static string[] GetFields(List<string[]> in_cRows, ref int ref_iRow, string in_sName, int in_iCount)
        {
            // Checks the row bound first, so running out of rows also throws FormatException
            // carrying the expected row name. On success, ref_iRow moves to the next row.
            if (in_cRows.Count <= ref_iRow || 1 + in_iCount != in_cRows[ref_iRow].Length || in_sName != in_cRows[ref_iRow][0])
            {
                throw new FormatException(in_sName);
            }
            return in_cRows[ref_iRow++].Skip(1).ToArray();
        }

        private static int[] GetInts(List<string[]> in_cRows, ref int ref_iRow, string in_sName, int in_iCount)
        {
            // int.Parse throws FormatException or OverflowException on a bad number, which
            // ReadSlfCsv's catch turns into false.
            return GetFields(in_cRows, ref ref_iRow, in_sName, in_iCount).Select(int.Parse).ToArray();
        }

        /// <summary>
        /// 1行を書く（カンマ・引用符・改行を含む値は引用符で囲む）
        /// </summary>
        private static void AppendRow(StringBuilder out_cText, params object[] in_cValues)
        {
            out_cText.AppendLine(string.Join(",", in_cValues.Select(l_cValue =>
            {
                // Convert.ToString turns null into an empty string and enums into their names.
                string l_sValue = Convert.ToString(l_cValue);
                // Only values containing a comma, quote, CR or LF are quoted; for example, a"b
                // becomes "a""b", and plain numbers stay bare.
                if (0 <= l_sValue.IndexOfAny(new char[] { ',', '"', '\r', '\n' }))
                {
                    l_sValue = "\"" + l_sValue.Replace("\"", "\"\"") + "\"";
                }
                return l_sValue;
            })));
        }
    }
}
