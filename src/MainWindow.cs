/*
 * Turns a guitar-tab grid into MIDI for a WPF window. The grid has 99 bars of 48 ticks, 4752 rows
 * of strum, pick and fret text. Events are either queued live through midiWrap or collected and
 * written as a format-1 Standard MIDI File. For each playable tick, readFret parses every string's
 * cells, looks up an action in a state table keyed by that fret-pick event and the string's
 * current state, and emits note, pitch and controller events spread across the strum. Live
 * playback is pull-driven: timer callbacks reach UiCursorSet on the UI thread, and each
 * beat-aligned play point there generates ticks up to the lookahead margin, every batch ending
 * with a new play point. Play state, per-string state, loop range and the time and tick counters
 * live in m_cPlayState and are shared by live playback, SMF export and stopping, so each path
 * resets them first. Stopping takes two steps: PlayStop reserves a stop, and the next position
 * event turns it into note-offs and an end point.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace DataGuitarist
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // ---------------------------------
        // Forms自動生成
        // ---------------------------------
        #region
        //タイトルへのアバウト表示追加
        #region GetSystemMenu で取得したハンドルを使用する
        [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(
          IntPtr hWnd, // ウィンドウのハンドル
          int bRevert  // 実行する操作 TRUE：初期状態に戻す、FALSE：コピー
          );

        /// <summary>
        /// Win32 import used with the system-menu handle; flag 0 appends a plain string item,
        /// MF_SEPARATOR a divider, and IDNewItem comes back as the wParam of the WM_SYSCOMMAND that
        /// hwndSourceHook checks.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "AppendMenu")]
        private static extern int AppendMenu(
          IntPtr hMenu,        // メニューのハンドル
          int Flagsw,          // メニューのフラグ
          int IDNewItem,       // メニュー項目の識別子
          string lpNewItem     // メニューの内容
          );
        #endregion

        /// <summary>
        /// Win32 message sent when a system-menu item is chosen; hwndSourceHook compares every
        /// incoming message number against it.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        /// <summary>
        /// Win32 flag that makes AppendMenu insert a separator line instead of a text item.
        /// </summary>
        private const int MF_SEPARATOR = 0x800;
        /// <summary>
        /// Command ID of the appended About item; it is compared with wParam in hwndSourceHook, so
        /// it must differ from the system's own SC_ command values, which lie far above it.
        /// </summary>
        private const int ABOUTPROGRAM = 100;
        /// <summary>
        /// Kept from OnSourceInitialized so the message hook stays attached to this window's
        /// handle.
        /// </summary>
        private HwndSource hwndSource;
        #endregion

        /// <summary>
        /// Created in MainWindowLoaded, once both grids exist, to keep DGBeat and DGFret scrolled
        /// to the same rows.
        /// </summary>
        private DataGridScrollSynchronizer ScrollSync;	// DataGridScrollSynchronizer

        /// <summary>
        /// Bound to UiCursorSet in the constructor; MMTimerTimeOut invokes it through the
        /// Dispatcher because timer callbacks arrive off the UI thread.
        /// </summary>
        private Action<MidiPlayState, Int32> DispatchCarsor;

        // SMF書き出し用イベントリスト
        private List<CNOTEEVENT> m_cNOTEEVENTs = new List<CNOTEEVENT>();

        // 演奏状態×フレットピックイベント＝演奏処理指示 の遷移表
        private FRETNEEDOPERATION[] m_FretOperationTable = new FRETNEEDOPERATION[]
        {
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_NON, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_FRETON, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_HammFRETON, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_HammFRETONForce, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_HammFRETONPH, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_SlideFRETONPH, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_FRETONandPICK, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_LeftMUTE, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_FRETONandRightMUTE, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_LeftMUTEandPICK, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICK },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_PICK, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_NOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_OFF, l_iFPEvt = FRETPICKEVENT.E_RightMUTE, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_NON, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_FRETON, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_HammFRETON, l_eNxtSts = STSTATUS.Z_ONPITCH, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_PITCH },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_HammFRETONForce, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_HAMMNOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_HammFRETONPH, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_DelayOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_HAMMNOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_SlideFRETONPH, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_DelayOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_SLIDENOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_FRETONandPICK, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_LeftMUTE, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_FRETONandRightMUTE, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_LeftMUTEandPICK, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICK },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_PICK, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_NOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ON, l_iFPEvt = FRETPICKEVENT.E_RightMUTE, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_NON, l_eNxtSts = STSTATUS.Z_ONPITCH, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_FRETON, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_HammFRETON, l_eNxtSts = STSTATUS.Z_ONPITCH, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_PITCH },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_HammFRETONForce, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_HAMMNOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_HammFRETONPH, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_HAMMNOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_SlideFRETONPH, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_HAMMNOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_FRETONandPICK, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_LeftMUTE, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_FRETONandRightMUTE, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_LeftMUTEandPICK, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICK },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_PICK, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = false, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_ONPITCH, l_iFPEvt = FRETPICKEVENT.E_RightMUTE, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NOTEOFF, l_bPitch0 = true, l_bFretUd = false, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_NON, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_FRETON, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_HammFRETON, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_HammFRETONForce, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_HammFRETONPH, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_SlideFRETONPH, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_FRETONandPICK, l_eNxtSts = STSTATUS.Z_ON, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NOTEON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_LeftMUTE, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_NON },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_FRETONandRightMUTE, l_eNxtSts = STSTATUS.Z_OFF, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_LeftMUTEandPICK, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = true, l_bNoteUd = true, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICK },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_PICK, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICK },
            new FRETNEEDOPERATION(){ l_eNowSts = STSTATUS.Z_MUTE, l_iFPEvt = FRETPICKEVENT.E_RightMUTE, l_eNxtSts = STSTATUS.Z_MUTE, l_eNoteOf = ENOTEOFFTYPE.E_NON, l_bPitch0 = false, l_bFretUd = false, l_bNoteUd = false, l_ePlayEvent = EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE }
        };
        /// <summary>
        /// Built from m_FretOperationTable by setFretOperationDic, keyed by (fret-pick event,
        /// current string state). Each row gives the next state, whether and how the sounding note
        /// ends (at once or delayed), whether pitch is reset, whether the held fret and the note
        /// fret are updated, and which event to play. The table has one row for each of twelve
        /// fret-pick events under each of four states, so every pairing of those events and states
        /// has an entry; a duplicate row would make Add throw at startup.
        /// </summary>
        public Dictionary<Tuple<FRETPICKEVENT, STSTATUS>, FRETNEEDOPERATION> m_DicFretOperation = new Dictionary<Tuple<FRETPICKEVENT, STSTATUS>, FRETNEEDOPERATION>();

        /// <summary>
        /// MIDI output, play queue and timer wrapper; the constructor calls Init and subscribes
        /// MMTimerTimeOut before anything is queued.
        /// </summary>
        internal MidiCtrlWrapper midiWrap = new MidiCtrlWrapper();
        /// <summary>
        /// Shared play state: status, tempo, time and tick counters, loop range, stroke state,
        /// per-string state and reserved commands; playback, export and UI handlers all read and
        /// write it.
        /// </summary>
        private CPlayStateData m_cPlayState = new CPlayStateData();
        /// <summary>
        /// Settings pulled from the GUI by ReadMidiSetting just before playback or export, and
        /// pushed back to the controls by SetMidiSetting.
        /// </summary>
        private CMidiSetting m_cMidiSetting = new CMidiSetting();
        /// <summary>
        /// One row per bar, 99 in all, bound to DGBar; its m_bLoop and m_bPlay flags drive the loop
        /// and current-bar highlighting.
        /// </summary>
        private List<BarCountItem> m_cBarCountList = new List<BarCountItem>();
        /// <summary>
        /// One FretItem per grid tick, 4752 in all (99 bars × 48), bound to both DGBeat and DGFret;
        /// m_iTickPlayStatus 0 marks a playable tick, 1 a tick that takes time but is not played, 2
        /// a tick skipped entirely.
        /// </summary>
        private List<FretItem> m_FretList = new List<FretItem>();
        /// <summary>
        /// Choices for the six open-note combo boxes; ReadOpenNoteSetting takes the selected key as
        /// the MIDI note number.
        /// </summary>
        private BaseNoteNumberDic m_cBassNoteNumberDic = new BaseNoteNumberDic();
        /// <summary>
        /// Choices for the six string channel combo boxes; ReadMidiChannelSetting takes the
        /// selected key as the channel.
        /// </summary>
        private MidiChannelDic m_cMidiChannelDic = new MidiChannelDic();
        /// <summary>
        /// Velocity choices shared by the nine velocity boxes, one per pick strength 1 to 9.
        /// </summary>
        private ValueList7bitNoZero m_cVelocityList = new ValueList7bitNoZero();
        /// <summary>
        /// Binding object behind the five pitch-output radio buttons; ReadPitchOutType maps its
        /// NumValue onto EPitchOutType.
        /// </summary>
        private CRadioButtonBinging5 m_cRdPitchChangeSend = new CRadioButtonBinging5();
        /// <summary>
        /// Choices for the default string-interval index used when a stroke cell gives no digit.
        /// </summary>
        private ValueList9 m_cTickDefault = new ValueList9();
        /// <summary>
        /// Choices for the tick-spread box, which SetMidiSetting hides.
        /// </summary>
        private ValueList4 m_cTickSpread = new ValueList4();
        /// <summary>
        /// Choices for the lookahead box, also hidden by SetMidiSetting; ReadLookahead stores the
        /// choice in m_cLookaheadBeatCount.
        /// </summary>
        private ValueList4 m_cLookaheadBar = new ValueList4();
        /// <summary>
        /// Bank select MSB choices for the program-change settings.
        /// </summary>
        private ValueList7bit m_cMsbBankList = new ValueList7bit();
        /// <summary>
        /// Bank select LSB choices for the program-change settings.
        /// </summary>
        private ValueList7bit m_cLsbBankList = new ValueList7bit();
        /// <summary>
        /// Program number choices; ReadProgramChange takes the selected key as the program number.
        /// </summary>
        private ValueList7bit128Dic m_cProgramChangeDic = new ValueList7bit128Dic();
        /// <summary>
        /// Choices for the air-pick note length in SMF ticks.
        /// </summary>
        private ValueListUnpickTick m_cUnpickedTickList = new ValueListUnpickTick();

        // 弦間隔番号ごとのTick480単位のずらし量
        private List<int> m_StringIntervalList = new List<int>() { 0, 2, 4, 6, 9, 12, 16, 20, 26, 32 };
        // 開放弦の標準ノート番号
        private List<byte> m_0FretDefaultNoteNoList = new List<byte>() { 64, 59, 55, 50, 45, 40 };
        // 開放弦のProminy用ノート番号
        private List<byte> m_0FretDefaultNoteNoProminyList = new List<byte>() { 88, 83, 79, 74, 69, 64 };
        // 弦ストップ用ノート番号
        private List<byte> m_StringStopNoteNoList = new List<byte>() { 125, 124, 123, 122, 121, 120 };

        /// <summary>
        /// Order matters here: the operation dictionary must exist before any readFret call, and
        /// the 99 bar rows must exist before UpdateSequenceDisp marks them.
        /// </summary>
        public MainWindow()
        {
            // Creates the XAML controls that setUiBinding and the rest of the class refer to.
            InitializeComponent();

            // Prepares the MIDI wrapper; the delegate registered next receives a play state and
            // tick, which MMTimerTimeOut forwards to the UI thread.
            midiWrap.Init();

            // MMTimerTimeOut:MidiPort(MIDI出力/入力にかかわらず)からの応答があると呼ばれる関数を登録する
            // ボタン処理ではない
            midiWrap.MidiCtrlTickReceiveDelegate += new MidiCtrlTickReceive(this.MMTimerTimeOut);

            // Product version of the running assembly, shown in the title while no file name is
            // set.
            System.Diagnostics.FileVersionInfo ver =
    System.Diagnostics.FileVersionInfo.GetVersionInfo(
        System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Stored before WindowTitleUpdate, which reads it when no file name is set.
            m_cPlayState.m_sFileVersion = ver.ProductVersion;
            //Title表示
            WindowTitleUpdate();

            //datagridのバインディング
            setUiBinding();

            // invoke用デリゲート作成
            DispatchCarsor = new Action<MidiPlayState, Int32>(this.UiCursorSet);

            // 演奏状態とフレットピックイベントから演奏処理指示を引くためのDictionaryを作成する
            setFretOperationDic();

            // Fills the bar and tick lists the grids were already bound to, so the grids are
            // refreshed rather than rebound.
            InitializeSettingAndSequence();

            // Puts the display into its stopped starting state; needs the bar rows created just
            // before.
            UpdateSequenceDisp();
        }

        /// <summary>
        /// Shared by the constructor and BtNew: syncs controls with settings, builds 99 bars of 4/4
        /// with two playable ticks per beat, and creates fresh per-string states.
        /// </summary>
        private void InitializeSettingAndSequence()
        {
            // Midi設定初期化
            // GUIとMIDI設定の内容を同期する
            SetMidiSetting();

            // 4/4拍子で小節とTickを作成
            setInitBarTick();

            // 初期フレット設定
            setNowPlayData();
        }

        /// <summary>
        /// Clears loop marks as stored, rewinds generation and sets STOP, which also stops the
        /// timer and refreshes the buttons through UiSet.
        /// </summary>
        private void UpdateSequenceDisp()
        {
            // ループ表示を更新し、演奏位置を先頭に戻して、ステータスを停止にする
            setLoop();
            // Next grid tick readFret would generate; zero restarts at the top of the sequence.
            m_cPlayState.m_cPlayTime.m_iMakeTickCount = 0;
            // Any state ends here as STOP, so the Play button is enabled after start-up and BtNew.
            SetPlayStatus(PLAYSTATUS.E_STOP);

            // シーケンスタブを選択させる
            TabSeq.IsSelected = true;
        }

        /// <summary>
        /// Binds each grid and combo box once to the collections created as fields; later code
        /// mutates these collections and calls Items.Refresh instead of rebinding.
        /// </summary>
        private void setUiBinding()
        {
            // Bar grid rows are the 99 BarCountItem objects; DGBar_MouseDoubleClick converts a row
            // r to tick r × 48.
            DGBar.ItemsSource = m_cBarCountList;
            // DGBeat and DGFret share m_FretList, so both show the same tick rows; ScrollSync
            // keeps them aligned.
            DGBeat.ItemsSource = m_FretList;
            DGFret.ItemsSource = m_FretList;

            // Text box and slider share the tempo object, so editing one updates the other through
            // binding.
            TextBoxTempo.DataContext = m_cPlayState.m_cTempo;
            ScBarTempo.DataContext = m_cPlayState.m_cTempo;

            // Scroll-follow flag read by UiCursorSet and GetMarginTickAtPlayPointTick.
            EnableScroll.DataContext = m_cPlayState.m_boolScroll;

            // All six channel boxes share one dictionary of channel choices.
            ComBSt0MidiCh.ItemsSource = m_cMidiChannelDic.MidiChDic;
            ComBSt1MidiCh.ItemsSource = m_cMidiChannelDic.MidiChDic;
            ComBSt2MidiCh.ItemsSource = m_cMidiChannelDic.MidiChDic;
            ComBSt3MidiCh.ItemsSource = m_cMidiChannelDic.MidiChDic;
            ComBSt4MidiCh.ItemsSource = m_cMidiChannelDic.MidiChDic;
            ComBSt5MidiCh.ItemsSource = m_cMidiChannelDic.MidiChDic;

            // All six open-note boxes share one dictionary of note choices.
            ComBSt0NoteNo.ItemsSource = m_cBassNoteNumberDic.BaseNoteNoDic;
            ComBSt1NoteNo.ItemsSource = m_cBassNoteNumberDic.BaseNoteNoDic;
            ComBSt2NoteNo.ItemsSource = m_cBassNoteNumberDic.BaseNoteNoDic;
            ComBSt3NoteNo.ItemsSource = m_cBassNoteNumberDic.BaseNoteNoDic;
            ComBSt4NoteNo.ItemsSource = m_cBassNoteNumberDic.BaseNoteNoDic;
            ComBSt5NoteNo.ItemsSource = m_cBassNoteNumberDic.BaseNoteNoDic;

            // The nine velocity boxes share one list; box n sets the velocity for pick strength n
            // + 1.
            ComBVelocity8.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity7.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity6.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity5.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity4.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity3.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity2.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity1.ItemsSource = m_cVelocityList.ValueList;
            ComBVelocity0.ItemsSource = m_cVelocityList.ValueList;

            // The five radio buttons share one binding object, so checking one changes the single
            // NumValue they all reflect.
            RdBPitchChage.DataContext = m_cRdPitchChangeSend;
            RdBPolyKeyDownOnly.DataContext = m_cRdPitchChangeSend;
            RdBPolyKeyUpOnly.DataContext = m_cRdPitchChangeSend;
            RdBPHLegato1Channel.DataContext = m_cRdPitchChangeSend;
            RdBPHLegato6Channel.DataContext = m_cRdPitchChangeSend;

            // Interval, spread and lookahead boxes each get their own value list.
            ComBTickDefaultNo.ItemsSource = m_cTickDefault.ValueList;
            ComBTickSpread.ItemsSource = m_cTickSpread.ValueList;
            ComBLockahead.ItemsSource = m_cLookaheadBar.ValueList;

            ComBBankSelMsb.ItemsSource = m_cMsbBankList.ValueList;
            ComBBankSelLsb.ItemsSource = m_cLsbBankList.ValueList;
            ComBProgChangeNo.ItemsSource = m_cProgramChangeDic.Value7bit128Dic;
            ComBUnpickedTick.ItemsSource = m_cUnpickedTickList.ValueList;

            // Bound to the send-at-start flag that MakeListTick480 and UiCursorSet's start-point
            // path check before emitting setup messages.
            CheckBoxSendProgramBendRangeAtStart.DataContext = m_cMidiSetting.m_cSendAtStartPlay;
        }
        /// <summary>
        /// Runs once the Win32 handle exists; the hook can only be attached from here on, not in
        /// the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) //ウィンドウの初期化
        {
            base.OnSourceInitialized(e); //親クラスの処理
            // Null when the window is not hosted in an HwndSource; then no hook is attached and
            // the About item does nothing.
            hwndSource = PresentationSource.FromVisual(this) as HwndSource; //ウィンドウのハンドルを取得
            if (hwndSource != null) //取得できたら・・・
            {
                hwndSource.AddHook(hwndSourceHook); //メッセージフック
            }
        }
        /// <summary>
        /// Reacts only to the About command and always returns zero without setting handled, so
        /// every message, including that one, still goes on to default processing.
        /// </summary>
        private IntPtr hwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                // wParam carries the menu item ID given to AppendMenu in MainWindowLoaded.
                if (wParam.ToInt32() == ABOUTPROGRAM)
                {
                    System.Diagnostics.FileVersionInfo ver =
    System.Diagnostics.FileVersionInfo.GetVersionInfo(
        System.Reflection.Assembly.GetExecutingAssembly().Location);
                    // Reads the version again at click time rather than using the one stored in
                    // m_cPlayState.
                    string sVer = string.Format("{0} {1}", "DataGuitarist", ver.ProductVersion);

                    MessageBox.Show(sVer, "About");

                }
            }
            // Zero with handled left false lets the default window procedure act on the message
            // too.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Runs after layout, when both grids and the window handle exist.
        /// </summary>
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // 拍表示とフレット表示のDataGridの縦スクロールを同期させる
            ScrollSync = new DataGridScrollSynchronizer(DGBeat, DGFret);
            // Only vertical offsets are synchronised, so each grid keeps its own horizontal
            // scroll.
            ScrollSync.Direction = SynchronizeDirection.Vertical;

            //タイトルへのアバウト表示追加
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // bRevert 0 returns the window's own copy of the system menu, which can be modified.
            IntPtr sysMenu = GetSystemMenu(hWnd, 0);
            // Divider first, then the About text item whose ID is matched in hwndSourceHook.
            AppendMenu(sysMenu, MF_SEPARATOR, 0, null);
            AppendMenu(sysMenu, 0, ABOUTPROGRAM, "About");
        }

        /// <summary>
        /// Stops the timer first, then empties the queue and closes the output device, the reverse
        /// of the order in which playback opens, queues and starts them.
        /// </summary>
        private void MainWindowClosed(object sender, EventArgs e)
        {
            // マルチメディアタイマをストップする
            midiWrap.TimerControl(false);
            // 演奏用キューをクリアする
            midiWrap.ClearPlayQue();
            // midiデバイスを閉じる
            midiWrap.CloseMidiOutDevice();
        }

        /// <summary>
        /// One PlayStringStatus per string index 0 to 5; setDefaultPlayData later resets these same
        /// objects rather than replacing them.
        /// </summary>
        private void setNowPlayData()
        {
            // The loop variable counts strings despite its name.
            for (byte fret = 0; fret < 6; fret++)
            {
                m_cPlayState.m_sPlayStringStatus[fret] = new PlayStringStatus();
            }
        }

        /// <summary>
        /// Resets per-string state before each playback or export so note-off and pitch logic start
        /// from known values; needs setNowPlayData to have run.
        /// </summary>
        private void setDefaultPlayData()
        {
            for (byte fret = 0; fret < 6; fret++)
            {
                m_cPlayState.m_sPlayStringStatus[fret].SetDefault();
            }
        }

        /// <summary>
        /// MMTImerクラスからのイベント　コールバック関数で実現
        /// ※MMTimerイベントは別スレッドで動く、UIの操作はUIスレッドでしか実行できないのでDispatcherを使う。
        /// </summary>
        public void MMTimerTimeOut(MidiPlayState a_ePlayState, Int32 a_Int32Tick)
        {
            // Invoke is synchronous, so the timer thread's callback does not return until
            // UiCursorSet has finished on the UI thread.
            Dispatcher.Invoke(DispatchCarsor, a_ePlayState, a_Int32Tick);
        }

        /// <summary>
        /// 再生状態のUI設定
        /// </summary>
        private void UiSet()
        {
            // Reads the stored status, so callers update it first through SetPlayStatus.
            PLAYSTATUS l_ePlayStatus = m_cPlayState.m_cPlayStatus.GetPlayStatus();

            //不要
            BtTest.Visibility = System.Windows.Visibility.Hidden;
            LbSequenceRefresh.Visibility = System.Windows.Visibility.Hidden;
            BTSequeceRefresh.Visibility = System.Windows.Visibility.Hidden;

            // PLAY enables only Stop, STOP only Play with settings editable; STOPWAIT and any
            // other value disable both so nothing new starts while queued events drain.
            switch (l_ePlayStatus)
            {
                case PLAYSTATUS.E_PLAY:
                    //ボタンの有効無効設定
                    BtPlay.IsEnabled = false;
                    BtStop.IsEnabled = true;
                    SetSettingUiEnable(false);
                    break;
                case PLAYSTATUS.E_STOP:
                    //ボタンの有効無効設定
                    BtPlay.IsEnabled = true;
                    BtStop.IsEnabled = false;
                    SetSettingUiEnable(true);
                    break;
                case PLAYSTATUS.E_STOPWAIT:
                default:
                    //ボタンの有効無効設定
                    BtPlay.IsEnabled = false;
                    BtStop.IsEnabled = false;
                    SetSettingUiEnable(false);
                    break;
            }
        }

        /// <summary>
        /// Shows the last loaded or saved file name when there is one, otherwise the program name
        /// with its version.
        /// </summary>
        private void WindowTitleUpdate()
        {
            if (0 < m_cPlayState.m_sFileName.Length)
            {
                this.MainWindowFrame.Title = m_cPlayState.m_sFileName;
            }
            else
            {
                this.MainWindowFrame.Title = "DataGuitarist " + m_cPlayState.m_sFileVersion;
            }
        }

        #region "再生・停止処理"
        /// <summary>
        /// 再生開始
        /// </summary>
        private void PlayStart()
        {
            // ダブルクリックした時に再生が開始される不可を避けるためにフォーカスを移動させる
            DGBar.Focus();

            // Midi IF Check And Open 開けなかったら、Midi IF階設定してくれと出して、制御を返す
            if (false == CheckAndOpenMIDIPort())
            {
                // Nothing is read, queued or started when no port is chosen or it fails to open.
                return;
            }

            // MidiSetting read
            ReadMidiSetting();

            //演奏用ステータス設定
            setDefaultPlayData();

            //演奏Tick設定
            int l_iPlayTick = DGFret.Items.IndexOf(DGFret.SelectedItem);
            // The selected fret row's index is the tick; -1 for no selection becomes tick 0.
            if (0x00 > l_iPlayTick)
            {
                l_iPlayTick = 0;
            }
            // Rounds down to the bar start, where readFret reads the bar's ticks per beat that
            // GetStrokeType needs; e.g. selected row 100 becomes (100 / 48) × 48 = 96.
            l_iPlayTick = (l_iPlayTick / 48) * 48;
            // Time base for the events generated after the start point, which is queued earlier at
            // time 10.
            m_cPlayState.m_cPlayTime.m_iLastOutTime = 100;
            // Clears the previous stroke direction so readFret decides it afresh.
            m_cPlayState.m_cStrokeStatus.m_eStroke = STROKEUPDOWN.E_NOSTROKE;

            //演奏開始命令
            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();
            // Control-track start event; when the wrapper reports it back, UiCursorSet's
            // eStartPoint path generates the first ticks from m_iPlayTick.
            l_cMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cMidiEvent.m_iPlayTick480 = 0;
            l_cMidiEvent.m_eEventType = MidiPlayState.eStartPoint;
            l_cMidiEvent.m_iPlayTick = l_iPlayTick;
            // Earlier than the base time set above, so sorting by time keeps the start point ahead
            // of every musical event.
            l_cMidiEvent.m_iPlayTime = 10;
            midiWrap.AddPlayQue(l_cMidiEvent);
            l_cMidiEvent = null;

            // Starts the timer after the start event is queued and switches to the sequence tab.
            SetPlayStatus(PLAYSTATUS.E_PLAY);
        }

        /// <summary>
        /// 停止要求（停止は演奏位置イベントの受信時に行う）
        /// </summary>
        private void PlayStop()
        {
            // Only requests a stop: status becomes STOPWAIT with the timer still running, the next
            // position event in UiCursorSet queues note-offs and an end point, and that end
            // point's return finally sets STOP.
            SetPlayStatus(PLAYSTATUS.E_STOPWAIT);
            // Read and cleared by UiCursorSet, which acts on it only for events other than the end
            // point.
            m_cPlayState.m_cOperationReserve.m_eCommand = OPERATIONCOMMAND.eStop;
        }

        /// <summary>
        /// Central status change: traces the transition, starts the timer on PLAY, stops it on STOP
        /// and any other value, leaves it running on STOPWAIT so queued events still play, then
        /// refreshes the UI.
        /// </summary>
        private void SetPlayStatus(PLAYSTATUS in_PlayStatus)
        {
            // Old status is read before SetPlayStatus overwrites it, so the trace shows both.
            Trace.WriteLine(string.Format("PlayStatus:{0}⇒{1}", m_cPlayState.m_cPlayStatus.GetPlayStatus(), in_PlayStatus));
            m_cPlayState.m_cPlayStatus.SetPlayStatus(in_PlayStatus);
            switch (in_PlayStatus)
            {
                case PLAYSTATUS.E_PLAY:
                    // Starting an already running timer happens in SendMidiSettingMessage's PLAY
                    // step; what that does is up to the wrapper.
                    midiWrap.TimerControl(true);
                    TabSeq.IsSelected = true;
                    break;
                case PLAYSTATUS.E_STOPWAIT:
                    break;
                case PLAYSTATUS.E_STOP:
                default:
                    midiWrap.TimerControl(false);
                    break;
            }
            UiSet();
        }

        /// <summary>
        /// ループの設定・解除を切り替える
        /// </summary>
        private void LoopSet()
        {
            // Toggles: an active loop is simply cleared; otherwise the selected bars become the
            // loop if CheckLoopLength accepts them, and a rejected range leaves looping off.
            if (m_cPlayState.m_LoopStatus.m_bLoop)
            {
                m_cPlayState.m_LoopStatus.m_bLoop = false;
            }
            else
            {
                int l_iStartBar = 0;
                int l_iEndBar = 0;
                // With nothing selected both bars become 1, giving a one-bar loop at the start.
                GetDGBarSelection(ref l_iStartBar, ref l_iEndBar);
                // Bar numbers are 1-based, loop indices 0-based: bars 3 to 4 give indices 2 to 3,
                // ticks 96 up to 192.
                int l_iStartIndex = l_iStartBar - 1;
                int l_iEndIndex = l_iEndBar - 1;
                if (CheckLoopLength(l_iStartIndex, l_iEndIndex))
                {
                    m_cPlayState.m_LoopStatus.m_bLoop = true;
                    m_cPlayState.m_LoopStatus.m_iStartIndex = l_iStartIndex;
                    m_cPlayState.m_LoopStatus.m_iEndIndex = l_iEndIndex;
                }
            }
            setLoop();
            // Focus moves to the fret grid so keys after L go to the sequence.
            DGFret.Focus();
        }

        /// <summary>
        /// ループ範囲に十分な演奏Tickがあるか確認する
        /// </summary>
        private bool CheckLoopLength(int in_iStartIndex, int in_iEndIndex)
        {
            // Accepts a range only if its last playable tick lies more than one beat (12 ticks)
            // after its first tick. Scans back from the range's last tick: a one-bar range at
            // index 0 with two playable ticks per beat finds tick 42 and passes; a bar cut to one
            // beat finds tick 6 and fails.
            int l_iStartTick = in_iStartIndex * 48;
            // Exclusive end: (1 + end index) × 48.
            int l_iPastEndTick = (1 + in_iEndIndex) * 48;
            int l_iLastPlayTick = l_iStartTick;
            bool l_bRet;
            for (int l_iTick = l_iPastEndTick - 1; l_iTick >= l_iStartTick; l_iTick--)
            {
                if (0 == m_FretList[l_iTick].m_iTickPlayStatus)
                {
                    l_iLastPlayTick = l_iTick;
                    break;
                }
            }
            // With no playable tick found the start tick is kept, the difference is zero and the
            // range is rejected.
            if (12 >= l_iLastPlayTick - l_iStartTick)
            {
                l_bRet = false;
            }
            else
            {
                l_bRet = true;
            }
            return l_bRet;
        }

        /// <summary>
        /// ループ状態を小節表示とTickに反映する
        /// </summary>
        private void setLoop()
        {
            // Derives tick bounds from the stored bar indices and marks exactly the looped bars;
            // the end tick is exclusive, e.g. indices 2 to 3 give ticks 96 up to 192.
            if (m_cPlayState.m_LoopStatus.m_bLoop)
            {
                m_cPlayState.m_LoopStatus.m_iStartTick = m_cPlayState.m_LoopStatus.m_iStartIndex * 48;
                m_cPlayState.m_LoopStatus.m_iPastEndTick = (1 + m_cPlayState.m_LoopStatus.m_iEndIndex) * 48;
                // Assumes the 99 bar rows created by setInitBarTick.
                for (int l_iBar = 0; l_iBar < 99; l_iBar++)
                {
                    if (m_cPlayState.m_LoopStatus.m_iStartIndex <= l_iBar && m_cPlayState.m_LoopStatus.m_iEndIndex >= l_iBar)
                    {
                        m_cBarCountList[l_iBar].m_bLoop = true;
                    }
                    else
                    {
                        m_cBarCountList[l_iBar].m_bLoop = false;
                    }
                }
            }
            else
            {
                // Loop off: every bar mark is cleared but the stored indices and ticks stay as
                // they were.
                for (int l_iBar = 0; l_iBar < 99; l_iBar++)
                {
                    m_cBarCountList[l_iBar].m_bLoop = false;
                }
            }
            // Loop state also governs the loop-export button and the Loop button's look.
            SetSaveLoopEnable();
        }

        /// <summary>
        /// MIDIポートの選択確認とオープン
        /// </summary>
        private bool CheckAndOpenMIDIPort()
        {
            // Opens the selected output device each time it is called; callers stop on false.
            bool l_bRet = true;
            // -2 is the value this check treats as no port chosen; any other number is passed to
            // the wrapper.
            if (-2 == m_cPlayState.m_cMidiPort.m_iMidiOutDeviceNumber)
            {
                MessageBox.Show("Select a MIDI Port.");
                l_bRet = false;
            }
            if (l_bRet)
            {
                int l_iResult = midiWrap.OpenMidiOutDevice(m_cPlayState.m_cMidiPort.m_iMidiOutDeviceNumber);
                // A nonzero return is treated as failure and shown as an error code.
                if (0 != l_iResult)
                {
                    MessageBox.Show("MIDI Port Open Failure. ErrorCode:" + l_iResult.ToString());
                    l_bRet = false;
                }
            }
            return l_bRet;
        }

        /// <summary>
        /// Sorts one batch by SMF tick and appends it to m_cNOTEEVENTs, then empties the batch.
        /// Batches are not merged, so SaveSmf sees them in append order; MakeSmfMessage writes an
        /// event earlier than its track's previous one with delta zero.
        /// </summary>
        private void SaveListToEventList(List<CNOTEEVENT> in_cNOTEEVENTs)
        {
            // Count is taken once; the list keeps its size until Clear.
            int iListMaxIndex = in_cNOTEEVENTs.Count();

            // Subtraction compares ticks; values stay small enough that it cannot overflow.
            in_cNOTEEVENTs.Sort((a, b) => a.m_iPlayTick480 - b.m_iPlayTick480);

            for (int l_iEventIndex = 0; l_iEventIndex < iListMaxIndex; l_iEventIndex++)
            {
                m_cNOTEEVENTs.Add(in_cNOTEEVENTs[l_iEventIndex]);
                //参照用の物は、参照クリア
                in_cNOTEEVENTs[l_iEventIndex] = null;
            }
            //参照クリア
            in_cNOTEEVENTs.Clear();
        }

        /// <summary>
        /// Byte-swaps so BinaryWriter, which writes little-endian, emits SMF's big-endian order:
        /// 0x12345678 becomes 0x78563412, written as 12 34 56 78.
        /// </summary>
        private UInt32 ConvertEndianUInt32(UInt32 in_Uint32Value)
        {
            UInt32 output = (in_Uint32Value >> 24) & 0xFF | (in_Uint32Value >> 8) & 0xFF00 |
                            (in_Uint32Value << 8) & 0xFF0000 | (in_Uint32Value << 24) & 0xFF000000;
            return output;
        }
        /// <summary>
        /// 16-bit version of the same swap: 480 (0x01E0) becomes 0xE001, written as bytes 01 E0.
        /// </summary>
        private UInt16 ConvertEndianUInt16(UInt16 in_UInt16Value)
        {
            UInt16 output = (ushort)(((in_UInt16Value) >> 8 & 0xFF) | ((in_UInt16Value) << 8 & 0xFF00));
            return output;
        }

        /// <summary>
        /// SMF(フォーマット1、7トラック、分解能480)で書き出す
        /// トラック0は制御イベント、トラック1～6は各弦のイベント
        /// デルタタイムは可変長数量で書く
        /// </summary>
        /// <param name="in_FileName"></param>
        private bool SaveSmf(string in_FileName)
        {
            // Stays false if any write throws.
            bool l_bStatus = false;

            try
            {
                // File.Create replaces an existing file; the using block closes it even if an
                // exception escapes.
                using (BinaryWriter binw = new BinaryWriter(File.Create(in_FileName)))
                {
                    // Header chunk: tag, length 6, format 1, seven tracks, 480 ticks per quarter
                    // note; a grid tick is 40 of these, so a 48-tick bar is 1920.
                    binw.Write(Encoding.UTF8.GetBytes("MThd"));
                    binw.Write(ConvertEndianUInt32(6));
                    binw.Write(ConvertEndianUInt16(1));
                    binw.Write(ConvertEndianUInt16(7));
                    binw.Write(ConvertEndianUInt16(480));

                    //制御トラック＋弦1-6のトラック
                    for (int fretNo = -1; fretNo < 6; fretNo++)
                    {
                        // Track -1 is the control track (events tagged with the control string
                        // number); tracks 0 to 5 hold each string's events.
                        int chNo;
                        if (0 <= fretNo)
                        {
                            chNo = fretNo;
                        }
                        else
                        {
                            chNo = CNOTEEVENT.msc_bControlEvent;
                        }

                        //トラックチャンク
                        binw.Write(Encoding.UTF8.GetBytes("MTrk"));

                        //ここは、ループ中は仮データだけ書いて、後で上書きしたい。
                        //そして、前のポジションに戻す。
                        long trckDataSizePosition = binw.BaseStream.Position;
                        // Placeholder length, patched after the events because the size is known
                        // only then.
                        binw.Write(ConvertEndianUInt32(0));

                        // Counts every byte after the length field, starting with the name event.
                        UInt32 trackSize = 0;

                        // Track name meta event: delta 0, FF 03, length 2, then two ASCII
                        // characters.
                        byte[] byteMidiEvent = new byte[6];

                        //トラック名メタイベント
                        byteMidiEvent[0] = 0x00;
                        byteMidiEvent[1] = 0xFF;
                        byteMidiEvent[2] = 0x03;
                        byteMidiEvent[3] = 0x02;

                        // Trackにトラックナンバー入力
                        if (CNOTEEVENT.msc_bControlEvent == chNo)
                        {
                            // Control track is named T0.
                            byteMidiEvent[4] = 0x54;//'T'
                            byteMidiEvent[5] = 0x30;//'0'
                        }
                        else
                        {
                            byteMidiEvent[4] = 0x53;//'S'
                            // String tracks are named S1 to S6.
                            byteMidiEvent[5] = (byte)(0x31 + fretNo);//'1'
                        }
                        //トラックネーム（文字コードの0x00＋トラックナンバー）
                        binw.Write(byteMidiEvent);
                        trackSize = trackSize + (UInt32)byteMidiEvent.Count();

                        // Every track scans the full event list and keeps only its own events.
                        int iListMaxIndex = m_cNOTEEVENTs.Count();

                        // Running SMF tick for deltas; reset per track because deltas are relative
                        // within a track.
                        int iLastTick480 = 0;
                        for (int l_iEventIndex = 0; l_iEventIndex < iListMaxIndex; l_iEventIndex++)
                        {
                            CNOTEEVENT l_cMidiEvent = m_cNOTEEVENTs[l_iEventIndex];
                            // End-point events pass for every track, so each track gets its own
                            // End of Track meta whatever string number the event carries.
                            if ((chNo == l_cMidiEvent.m_bStringNo) ||
                                (MidiPlayState.eEndPoint == l_cMidiEvent.m_eEventType))
                            {

                                // Ten bytes cover the longest case, a tempo meta with a four-byte
                                // delta.
                                byte[] bTempByteArray = new byte[10];
                                byte bWriteDataCount = MakeSmfMessage(l_cMidiEvent, ref iLastTick480, ref bTempByteArray);
                                // Types MakeSmfMessage does not encode return zero and are left
                                // out.
                                if (0 < bWriteDataCount)
                                {
                                    binw.Write(bTempByteArray, 0, bWriteDataCount);
                                    trackSize = trackSize + bWriteDataCount;
                                }

                            }
                        }

                        //トラックサイズ書き込み
                        long endPos = binw.BaseStream.Position;
                        //トラックサイズは、MTrkの後4バイトに書く
                        binw.BaseStream.Position = trckDataSizePosition;
                        // Seek back, write the real length, then return to the end so the next
                        // chunk follows.
                        binw.Write(ConvertEndianUInt32(trackSize));
                        binw.BaseStream.Position = endPos;
                    }
                    // Set only after all seven tracks are written.
                    l_bStatus = true;
                }
            }
            catch (System.Exception e)
            {
                // Any exception, including a failed File.Create, is shown as a message box and
                // reported as false.
                MessageBox.Show(e.Message);
                l_bStatus = false;
            }

            // Collected events are dropped whether or not writing succeeded, so each export
            // rebuilds them.
            m_cNOTEEVENTs.Clear();

            return l_bStatus;
        }

        /// <summary>
        /// Builds one track event into out_bMidiMessage: a variable-length delta from the previous
        /// written tick followed by the message bytes. Bytes 0 to 3 hold the delta right-aligned
        /// and the message starts at byte 4, so copying from the first used delta byte yields one
        /// contiguous event. Returns the byte count, zero for types it does not encode.
        /// </summary>
        private byte MakeSmfMessage(CNOTEEVENT in_cMidiEvent, ref int ref_iPreviousTick, ref byte[] out_bMidiMessage)
        {
            byte[] byteMidiEvent = new byte[10];

            int iDiffTick = in_cMidiEvent.m_iPlayTick480 - ref_iPreviousTick;

            // A negative delta becomes zero and the previous tick is not moved back, so later
            // deltas stay relative to the latest tick written.
            if (0 > iDiffTick)
            {
                iDiffTick = 0x00;
            }
            else
            {
                ref_iPreviousTick = in_cMidiEvent.m_iPlayTick480;

            }

            // デルタタイムを可変長数量にする
            byte bTimelength = MakeDiffTick((UInt32)iDiffTick, ref byteMidiEvent);

            byte bLength;
            switch (in_cMidiEvent.m_eEventType)
            {
                case MidiPlayState.eProgramChange:
                    // Channel is masked to 0 to 15; program change carries a single data byte.
                    byteMidiEvent[4] = (byte)(0xC0 + (0x0F & in_cMidiEvent.m_bChannel));//STATUS Program Change
                    byteMidiEvent[5] = in_cMidiEvent.m_bData1;//data1
                    bLength = 2;
                    break;
                case MidiPlayState.eNoteOff:
                    // Note-off, note-on, control change, pitch bend and poly pressure all carry
                    // two data bytes after the status.
                    byteMidiEvent[4] = (byte)(0x80 + (0x0F & in_cMidiEvent.m_bChannel));//STATUS Note off
                    byteMidiEvent[5] = in_cMidiEvent.m_bData1;//data1
                    byteMidiEvent[6] = in_cMidiEvent.m_bData2;//data2:velocity
                    bLength = 3;
                    break;
                case MidiPlayState.eNoteOn:
                    byteMidiEvent[4] = (byte)(0x90 + (0x0F & in_cMidiEvent.m_bChannel));//STATUS Note on
                    byteMidiEvent[5] = in_cMidiEvent.m_bData1;//data1
                    byteMidiEvent[6] = in_cMidiEvent.m_bData2;//data2:velocity
                    bLength = 3;
                    break;
                case MidiPlayState.eControlChange:
                    byteMidiEvent[4] = (byte)(0xB0 + (0x0F & in_cMidiEvent.m_bChannel));//STATUS Control change
                    byteMidiEvent[5] = in_cMidiEvent.m_bData1;//data1
                    byteMidiEvent[6] = in_cMidiEvent.m_bData2;//data2
                    bLength = 3;
                    break;
                case MidiPlayState.ePitchBend:
                    byteMidiEvent[4] = (byte)(0xE0 + (0x0F & in_cMidiEvent.m_bChannel));//STATUS PitchBend
                    byteMidiEvent[5] = in_cMidiEvent.m_bData1;//data1
                    byteMidiEvent[6] = in_cMidiEvent.m_bData2;//data2
                    bLength = 3;
                    break;
                case MidiPlayState.ePolyKeyPress:
                    byteMidiEvent[4] = (byte)(0xA0 + (0x0F & in_cMidiEvent.m_bChannel));//STATUS Poly key press
                    byteMidiEvent[5] = in_cMidiEvent.m_bData1;//data1
                    byteMidiEvent[6] = in_cMidiEvent.m_bData2;//data2
                    bLength = 3;
                    break;
                case MidiPlayState.eTempoChange:
                    // Set Tempo meta: FF 51 03 and three bytes of microseconds per quarter note.
                    byteMidiEvent[4] = 0xFF;//STATUS meta event
                    byteMidiEvent[5] = 0x51;//data1
                    byteMidiEvent[6] = 0x03;//data2

                    // Tempo is stored ×10, so 600000000 / value is microseconds per quarter: 1200
                    // (120.0 BPM) gives 500000. The stored value must be nonzero.
                    UInt32 iDeltaTempo = (UInt32)(600000000 / in_cMidiEvent.m_iTempo10Times);

                    byteMidiEvent[7] = (byte)(0xFF & (iDeltaTempo >> 16));
                    byteMidiEvent[8] = (byte)(0xFF & (iDeltaTempo >> 8));
                    byteMidiEvent[9] = (byte)(0xFF & (iDeltaTempo));
                    bLength = 6;
                    break;
                case MidiPlayState.eEndPoint:
                    // End of Track meta: FF 2F 00.
                    byteMidiEvent[4] = 0xFF;//STATUS meta event
                    byteMidiEvent[5] = 0x2f;//data1
                    byteMidiEvent[6] = 0x00;//data2
                    bLength = 3;
                    break;
                default:
                    // Other types, such as the start, play-point and reset control events, produce
                    // nothing in the file.
                    bLength = 0;
                    break;
            }
            byte writeDataNum = 0x00;
            if (0 != bLength)
            {
                // Bytes copied = delta bytes kept plus message length: a one-byte delta with a
                // three-byte note-on starts at index 3 and copies 4 + 3 − 3 = 4 bytes.
                writeDataNum = (byte)(4 + bLength - bTimelength);
                Array.Copy(byteMidiEvent, bTimelength, out_bMidiMessage, 0, writeDataNum);
            }

            return (writeDataNum);
        }

        /// <summary>
        /// Encodes the delta as a 4-byte MIDI variable-length quantity, 7 bits per byte with the
        /// high bit set on all but the last, and returns the index of the first byte to keep.
        /// Leading bytes equal to 0x80 carry no value and are skipped: 200 gives 80 80 81 48 and
        /// returns 2, so 81 48 is written; 100 gives 80 80 80 64 and returns 3.
        /// </summary>
        private byte MakeDiffTick(UInt32 in_lDiffTick, ref byte[] out_bData)
        {
            // Only the low 28 bits are encoded, the most a four-byte quantity holds.
            out_bData[0] = (byte)(0x80 | (0x7F & (in_lDiffTick >> 21)));
            out_bData[1] = (byte)(0x80 | (0x7F & (in_lDiffTick >> 14)));
            out_bData[2] = (byte)(0x80 | (0x7F & (in_lDiffTick >> 7)));
            out_bData[3] = (byte)((0x7F) & in_lDiffTick);
            byte bResultLength = 0x00;

            // Stops at 3 at most, so the final byte is always written, even for a zero delta.
            for (; bResultLength < 0x03; bResultLength++)
            {
                if (0x80 < out_bData[bResultLength])
                {
                    break;
                }
            }
            return (bResultLength);
        }

        /// <summary>
        /// 再生ボタン押下時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtPlay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same path as Space when stopped.
            PlayStart();
        }

        private void BtStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Requests a stop; the status passes through STOPWAIT first.
            PlayStop();
        }

        private void BtLoop_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle as the L key.
            LoopSet();
        }

        /// <summary>
        /// Bound to the test button, which UiSet keeps hidden.
        /// </summary>
        private void BtTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// MIDI送信命令にて実行
        /// </summary>
        private void SendMidiSettingMessage(MidiSettingSendState in_SendSetting)
        {
            // Midi IF Check And Open 開けなかったら、Midi IF設定してくれと出して、制御を返す
            if (false == CheckAndOpenMIDIPort())
            {
                // Sends nothing and leaves the status unchanged if the port cannot be opened.
                return;
            }

            //演奏キュー作成
            List<CNOTEEVENT> l_cMidiEvent = new List<CNOTEEVENT>();

            // Builds a one-shot batch for the chosen command, appends an end point and queues it.
            // Times start at 10; tick count -1 makes the end point carry tick -1, so when it comes
            // back UiCursorSet skips the cursor move and bar highlight but still stops.
            m_cPlayState.m_cPlayTime.m_iLastOutTime = 10;
            m_cPlayState.m_cPlayTime.m_iMakeTickCount = -1;
            // Each case appends to the same list, sharing and advancing m_cPlayTime.
            switch (in_SendSetting)
            {
                case MidiSettingSendState.eGMReset:
                    SendGMGSReset(MidiPlayState.eGMReset, m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    break;

                case MidiSettingSendState.eGSReset:
                    SendGMGSReset(MidiPlayState.eGSReset, m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    break;

                case MidiSettingSendState.eProgramChange:
                    SendProgramChange(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    break;

                case MidiSettingSendState.ePitchBend:
                    SendBendRange(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    break;

                case MidiSettingSendState.eGSPitchBendUp:
                    SendGSExclusive(EPitchOutType.PolyExUpOnly, m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    break;

                case MidiSettingSendState.eGSPitchBendDown:
                    SendGSExclusive(EPitchOutType.PolyExDownOnly, m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    break;

                case MidiSettingSendState.eAllNotOffResetAllController:
                    SendAllSoundOffAndResetAllController(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    break;

                case MidiSettingSendState.eProminyMultiSetting:
                    // The instrument setup exists only for the two PHLegato modes; any other mode
                    // sends nothing here.
                    if (EPitchOutType.PHLegato6Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                    {
                        SendProminyMultiSetting(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    }
                    else if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                    {
                        SendProminySingleSetting(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    }

                    break;

                default:
                    break;
            }

            // The end point lets the status return to STOP once this batch has played.
            SetPlayStopListAdd(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);

            // Sorted by time before queuing, so the end point, 50 units after the last message,
            // goes out last.
            SaveListToQue(l_cMidiEvent);
            l_cMidiEvent = null;

            // PLAY starts the timer; STOPWAIT then locks the controls until the end point arrives
            // and UiCursorSet sets STOP.
            SetPlayStatus(PLAYSTATUS.E_PLAY);
            SetPlayStatus(PLAYSTATUS.E_STOPWAIT);
        }

        /// <summary>
        /// Live counterpart of SaveListToEventList: sorts the batch by play time, hands each event
        /// to the wrapper's queue and empties the batch.
        /// </summary>
        private void SaveListToQue(List<CNOTEEVENT> in_cNOTEEVENTs)
        {
            int iListMaxIndex = in_cNOTEEVENTs.Count();

            // Ordering is by play time only; SMF ticks play no part in live output.
            in_cNOTEEVENTs.Sort((a, b) => a.m_iPlayTime - b.m_iPlayTime);

            for (int l_iEventIndex = 0; l_iEventIndex < iListMaxIndex; l_iEventIndex++)
            {
                midiWrap.AddPlayQue(in_cNOTEEVENTs[l_iEventIndex]);
                //参照用の物は、参照クリア
                in_cNOTEEVENTs[l_iEventIndex] = null;
            }
            //参照クリア
            in_cNOTEEVENTs.Clear();
        }

        /// <summary>
        /// Appends the end-point control event 50 time units after the last output time, also
        /// advancing that time; its tick is the current generation tick, which UiCursorSet receives
        /// when it arrives.
        /// </summary>
        private void SetPlayStopListAdd(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();
            l_cMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;
            // Advancing the shared time here keeps anything queued later after the end point.
            in_cPlayTime.m_iLastOutTime = in_cPlayTime.m_iLastOutTime + 50;
            l_cMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime;
            l_cMidiEvent.m_eEventType = MidiPlayState.eEndPoint;
            l_cMidiEvent.m_iPlayTick = in_cPlayTime.m_iMakeTickCount;
            ref_MidiEventList.Add(l_cMidiEvent);
        }
        /// <summary>
        /// One control event of the given reset type at the current time; later messages are placed
        /// 60 units after it.
        /// </summary>
        private void SendGMGSReset(MidiPlayState in_PlayState, CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();
            l_cMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;

            l_cMidiEvent.m_eEventType = in_PlayState;
            l_cMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime;
            l_cMidiEvent.m_iPlayTick = 0;

            ref_MidiEventList.Add(l_cMidiEvent);
            in_cPlayTime.m_iLastOutTime = in_cPlayTime.m_iLastOutTime + 60;
        }

        /// <summary>
        /// One eGSSystemExclusive event per distinct channel used by the strings, its data set by
        /// the requested up-only or down-only type.
        /// </summary>
        private void SendGSExclusive(EPitchOutType in_ePitchOutType, CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            byte[] l_bSendMidiChList = new byte[16];
            // Distinct channels ascending; only the first returned count of entries is valid.
            byte bUsingMidiChannel = GetSendMidiChannelList(ref l_bSendMidiChList);
            for (byte l_byteMidiChLoop = 0; l_byteMidiChLoop < bUsingMidiChannel; l_byteMidiChLoop++)
            {
                byte l_bSendMidiCh = l_bSendMidiChList[l_byteMidiChLoop];
                SendBendExclusiveAtChannel(in_ePitchOutType, in_cPlayTime, ref ref_MidiEventList, l_bSendMidiCh);
            }
            l_bSendMidiChList = null;
        }

        /// <summary>
        /// Bank select and program change per distinct channel, so a channel shared by several
        /// strings is set once.
        /// </summary>
        private void SendProgramChange(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            byte[] l_bSendMidiChList = new byte[16];
            byte bUsingMidiChannel = GetSendMidiChannelList(ref l_bSendMidiChList);
            for (byte l_byteMidiChLoop = 0; l_byteMidiChLoop < bUsingMidiChannel; l_byteMidiChLoop++)
            {
                byte l_bSendMidiCh = l_bSendMidiChList[l_byteMidiChLoop];
                SendProgramChangeAtChannel(in_cPlayTime, ref ref_MidiEventList, l_bSendMidiCh);
            }
            l_bSendMidiChList = null;
        }
        /// <summary>
        /// Per distinct channel: pitch bend centre in PitchBend mode only, then All Sound Off, then
        /// Reset All Controllers.
        /// </summary>
        private void SendAllSoundOffAndResetAllController(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            byte[] l_bSendMidiChList = new byte[16];
            byte bUsingMidiChannel = GetSendMidiChannelList(ref l_bSendMidiChList);
            for (byte l_byteMidiChLoop = 0; l_byteMidiChLoop < bUsingMidiChannel; l_byteMidiChLoop++)
            {
                byte l_bSendMidiCh = l_bSendMidiChList[l_byteMidiChLoop];
                if (EPitchOutType.PitchBend == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    SendPitchBend0AtChannel(in_cPlayTime, ref ref_MidiEventList, l_bSendMidiCh);
                }
                SendAllSoundOffAtChannel(in_cPlayTime, ref ref_MidiEventList, l_bSendMidiCh);
                SendResetAllControllerAtChannel(in_cPlayTime, ref ref_MidiEventList, l_bSendMidiCh);
            }
            l_bSendMidiChList = null;
        }

        /// <summary>
        /// String i gets the setup on its own channel, tagged with its string number, so in SMF
        /// export each string's setup lands in that string's track.
        /// </summary>
        private void SendProminyMultiSetting(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            for (byte l_byteStringToChLoop = 0; l_byteStringToChLoop < 6; l_byteStringToChLoop++)
            {
                // Channel comes from the stored setting, which SetMidiChannelAnd0FretNote sets to
                // the string index in six-channel mode.
                byte l_bSendMidiCh = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[l_byteStringToChLoop];
                SendProminyInstrumentSet(in_cPlayTime, true, ref ref_MidiEventList, l_bSendMidiCh, l_byteStringToChLoop);
            }
        }

        /// <summary>
        /// Setup on string 0's channel, tagged as a control event so it goes to the control track.
        /// </summary>
        private void SendProminySingleSetting(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            byte l_bSendMidiCh = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[0];
            SendProminyInstrumentSet(in_cPlayTime, false, ref ref_MidiEventList, l_bSendMidiCh, CNOTEEVENT.msc_bControlEvent);
        }



        /// <summary>
        /// 弦に割り当てられたMIDI Chに、ピッチの出力方法に応じたベンド設定を送信
        /// </summary>
        private void SendBendRange(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            // Per distinct channel: the two PolyEx modes send the exclusive bend setting, every
            // other mode the RPN pitch bend range.
            byte[] l_bSendMidiChList = new byte[16];
            byte bUsingMidiChannel = GetSendMidiChannelList(ref l_bSendMidiChList);
            for (byte l_byteMidiChLoop = 0; l_byteMidiChLoop < bUsingMidiChannel; l_byteMidiChLoop++)
            {
                byte l_bSendMidiCh = l_bSendMidiChList[l_byteMidiChLoop];
                switch (m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    case EPitchOutType.PolyExUpOnly:
                    case EPitchOutType.PolyExDownOnly:
                        SendBendExclusiveAtChannel(m_cMidiSetting.m_cPitchOutType.m_bPitchOutType,
                                                   in_cPlayTime,
                                                   ref ref_MidiEventList,
                                                   l_bSendMidiCh);
                        break;
                    case EPitchOutType.PitchBend:
                    default:
                        //RPNでピッチベンドのレンジを設定する
                        SendBendRangeAtChannel(in_cPlayTime, ref ref_MidiEventList, l_bSendMidiCh);
                        break;
                }
            }
            l_bSendMidiChList = null;
        }

        /// <summary>
        /// 弦に割り当てられたチャンネルを重複なく、
        /// ゼロからナンバー順に並べて、
        /// 設定対象チャンネルリストにして返却する。
        /// </summary>
        /// <param name="a_MidiChannelList"></param>
        private byte GetSendMidiChannelList(ref byte[] a_MidiChannelList)
        {
            // Marks each string's channel in a 16-slot table, then lists the marked ones in
            // ascending order; e.g. channels 3, 0, 3, 5, 0, 1 give 0, 1, 3, 5 and return 4.
            // Channels of 16 or more are left out.
            byte bLoop;
            byte j;
            byte bChNo;
            // A fresh table per call, so channels are never counted twice.
            bool[] TempUserList16 = new bool[16];
            //作業リスト初期化
            for (bLoop = 0x00; bLoop < 16; bLoop++)
            {
                TempUserList16[bLoop] = false;
            }

            for (j = 0x00; j < 6; j++)
            {
                bLoop = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[j];
                if ((0 <= bLoop) & (16 > bLoop))
                {
                    TempUserList16[bLoop] = true;
                }
            }
            //弦が割り当てられたチャンネルだけ、リストにする
            bChNo = 0;
            for (bLoop = 0x00; bLoop < 16; bLoop++)
            {
                if (true == TempUserList16[bLoop])
                {
                    a_MidiChannelList[bChNo] = bLoop;
                    bChNo++;
                }
            }
            TempUserList16 = null;
            // Number of valid entries written into the caller's array.
            return bChNo;

        }

        //各弦に設定されたMIDIチャンネルにバンクセレクトとプログラムチェンジを送信
        private void SendProgramChangeAtChannel(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList, byte l_bSendMidiCh)
        {

            // Bank Select MSB (controller 0), Bank Select LSB (controller 32), then Program
            // Change. Each message takes the next SMF tick and the next time unit, so sorting
            // keeps this order.
            CNOTEEVENT l_csMidiEvent = new CNOTEEVENT();
            l_csMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            // Post-increment gives each message its own tick and moves the shared counter past it.
            l_csMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_csMidiEvent.m_eEventType = MidiPlayState.eControlChange;
            l_csMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_csMidiEvent.m_iPlayTick = 0;
            l_csMidiEvent.m_bChannel = l_bSendMidiCh;
            l_csMidiEvent.m_bData1 = 0;
            l_csMidiEvent.m_bData2 = (byte)(m_cMidiSetting.m_cProgramChange.m_iControlChangeMSB);
            ref_MidiEventList.Add(l_csMidiEvent);


            CNOTEEVENT l_csMidiEvent2 = new CNOTEEVENT();
            l_csMidiEvent2.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_csMidiEvent2.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_csMidiEvent2.m_eEventType = MidiPlayState.eControlChange;
            l_csMidiEvent2.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_csMidiEvent2.m_iPlayTick = 0;
            l_csMidiEvent2.m_bChannel = l_bSendMidiCh;
            l_csMidiEvent2.m_bData1 = 32;
            l_csMidiEvent2.m_bData2 = (byte)(m_cMidiSetting.m_cProgramChange.m_iControlChangeLSB);
            ref_MidiEventList.Add(l_csMidiEvent2);

            CNOTEEVENT l_csMidiEvent3 = new CNOTEEVENT();
            l_csMidiEvent3.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_csMidiEvent3.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_csMidiEvent3.m_eEventType = MidiPlayState.eProgramChange;
            l_csMidiEvent3.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_csMidiEvent3.m_iPlayTick = 0;
            l_csMidiEvent3.m_bChannel = l_bSendMidiCh;
            l_csMidiEvent3.m_bData1 = (byte)(m_cMidiSetting.m_cProgramChange.m_iProgramChangeNo);
            l_csMidiEvent3.m_bData2 = 0;
            ref_MidiEventList.Add(l_csMidiEvent3);

        }

        /// <spec>
        /// RPNによるピッチベンドのレンジ設定
        ///　RPN MSB(101):0
        ///　RPN LSB(100):0
        /// データーエントリー MSB(6)：12半音
        /// データーエントリー LSB(38)：0
        /// </spec>
        private void SendBendRangeAtChannel(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList, byte l_bSendMidiCh)
        {
            // Sets the pitch bend range through RPN 0: controllers 101 and 100 select the
            // parameter, then 6 and 38 enter 12 semitones and 0 cents. Each step gets its own tick
            // and time so sorting keeps the order.
            CNOTEEVENT l_csMidiEvent = new CNOTEEVENT();
            l_csMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_csMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;
            l_csMidiEvent.m_eEventType = MidiPlayState.eControlChange;
            l_csMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_csMidiEvent.m_iPlayTick = 0;
            l_csMidiEvent.m_bChannel = l_bSendMidiCh;
            l_csMidiEvent.m_bData1 = 101;
            l_csMidiEvent.m_bData2 = 00;
            ref_MidiEventList.Add(l_csMidiEvent);

            CNOTEEVENT l_csMidiEvent2 = new CNOTEEVENT();
            l_csMidiEvent2.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_csMidiEvent2.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;
            l_csMidiEvent2.m_eEventType = MidiPlayState.eControlChange;
            l_csMidiEvent2.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_csMidiEvent2.m_iPlayTick = 0;
            l_csMidiEvent2.m_bChannel = l_bSendMidiCh;
            l_csMidiEvent2.m_bData1 = 100;
            l_csMidiEvent2.m_bData2 = 0;
            ref_MidiEventList.Add(l_csMidiEvent2);

            CNOTEEVENT l_csMidiEvent3 = new CNOTEEVENT();
            l_csMidiEvent3.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_csMidiEvent3.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_csMidiEvent3.m_eEventType = MidiPlayState.eControlChange;
            l_csMidiEvent3.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_csMidiEvent3.m_iPlayTick = 0;
            l_csMidiEvent3.m_bChannel = l_bSendMidiCh;
            l_csMidiEvent3.m_bData1 = 6;
            // 12 semitones, the same ±12 range getBendValue scales to.
            l_csMidiEvent3.m_bData2 = 12;
            ref_MidiEventList.Add(l_csMidiEvent3);

            CNOTEEVENT l_csMidiEvent4 = new CNOTEEVENT();
            l_csMidiEvent4.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_csMidiEvent4.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;
            l_csMidiEvent4.m_eEventType = MidiPlayState.eControlChange;
            l_csMidiEvent4.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_csMidiEvent4.m_iPlayTick = 0;
            l_csMidiEvent4.m_bChannel = l_bSendMidiCh;
            l_csMidiEvent4.m_bData1 = 38;
            l_csMidiEvent4.m_bData2 = 00;
            ref_MidiEventList.Add(l_csMidiEvent4);
        }
        /// <summary>
        /// A single eGSSystemExclusive event for the channel; data1 is fixed and data2 differs
        /// between the up-only and down-only types. It takes the next time unit but keeps the
        /// current SMF tick.
        /// </summary>
        private void SendBendExclusiveAtChannel(EPitchOutType in_PitchOutType, CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList, byte l_bSendMidiCh)
        {

            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();

            l_cMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;

            l_cMidiEvent.m_eEventType = MidiPlayState.eGSSystemExclusive;
            l_cMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent.m_iPlayTick = 0;
            l_cMidiEvent.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent.m_bData1 = 48;
            if (EPitchOutType.PolyExUpOnly == in_PitchOutType)
            {
                l_cMidiEvent.m_bData2 = 76;
            }
            else
            {
                l_cMidiEvent.m_bData2 = 52; 
            }
            ref_MidiEventList.Add(l_cMidiEvent);
        }
        //各弦に設定されたMIDIチャンネルについて、オールサウンドオフを送信する
        private void SendAllSoundOffAtChannel(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList, byte l_bSendMidiCh)
        {

            // Controller 120 value 0 (All Sound Off) at the current tick and the next time unit.
            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();
            l_cMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;

            l_cMidiEvent.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent.m_iPlayTick = 0;
            l_cMidiEvent.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent.m_bData1 = 120;
            l_cMidiEvent.m_bData2 = 0;
            ref_MidiEventList.Add(l_cMidiEvent);
        }
        /// <summary>
        /// Controller 121 (Reset All Controllers), one time unit after the previous message.
        /// </summary>
        private void SendResetAllControllerAtChannel(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList, byte l_bSendMidiCh)
        {

            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();
            l_cMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;

            l_cMidiEvent.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent.m_iPlayTick = 0;
            l_cMidiEvent.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent.m_bData1 = 121;
            l_cMidiEvent.m_bData2 = 0;
            ref_MidiEventList.Add(l_cMidiEvent);
        }
        /// <summary>
        /// Pitch bend to centre: LSB 0, MSB 64 gives 64 × 128 = 8192.
        /// </summary>
        private void SendPitchBend0AtChannel(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList, byte l_bSendMidiCh)
        {

            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();
            l_cMidiEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;
            l_cMidiEvent.m_eEventType = MidiPlayState.ePitchBend;
            l_cMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent.m_iPlayTick = 0;
            l_cMidiEvent.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent.m_bData1 = 0; //ピッチベンド中央値(8192)の下位
            l_cMidiEvent.m_bData2 = 64; //ピッチベンド中央値(8192)の上位
            ref_MidiEventList.Add(l_cMidiEvent);
        }
        /// <summary>
        /// Six controller messages on one channel, each on the next tick and time unit. Two depend
        /// on l_b6ChannelSet: controller 56's value, and the fifth message, which is controller 53
        /// with a per-string value in six-channel mode and controller 15 with 0 otherwise.
        /// </summary>
        private void SendProminyInstrumentSet(CPlayTime in_cPlayTime, bool l_b6ChannelSet, ref List<CNOTEEVENT> ref_MidiEventList, byte l_bSendMidiCh, byte in_bStringNo)
        {

            CNOTEEVENT l_cMidiEvent = new CNOTEEVENT();
            // The caller's string number decides which SMF track these land in.
            l_cMidiEvent.m_bStringNo = in_bStringNo;
            l_cMidiEvent.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_cMidiEvent.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent.m_iPlayTick = 0;
            l_cMidiEvent.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent.m_bData1 = 45;
            l_cMidiEvent.m_bData2 = 0;
            ref_MidiEventList.Add(l_cMidiEvent);
            CNOTEEVENT l_cMidiEvent2 = new CNOTEEVENT();
            l_cMidiEvent2.m_bStringNo = in_bStringNo;
            l_cMidiEvent2.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_cMidiEvent2.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent2.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent2.m_iPlayTick = 0;
            l_cMidiEvent2.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent2.m_bData1 = 31;
            l_cMidiEvent2.m_bData2 = 1;
            ref_MidiEventList.Add(l_cMidiEvent2);

            CNOTEEVENT l_cMidiEvent3 = new CNOTEEVENT();
            l_cMidiEvent3.m_bStringNo = in_bStringNo;
            l_cMidiEvent3.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_cMidiEvent3.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent3.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent3.m_iPlayTick = 0;
            l_cMidiEvent3.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent3.m_bData1 = 56;
            if (l_b6ChannelSet)
            {
                l_cMidiEvent3.m_bData2 = 0x00;
            }
            else
            {
                l_cMidiEvent3.m_bData2 = 100;
            }
            ref_MidiEventList.Add(l_cMidiEvent3);


            CNOTEEVENT l_cMidiEvent4 = new CNOTEEVENT();
            l_cMidiEvent4.m_bStringNo = in_bStringNo;
            l_cMidiEvent4.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_cMidiEvent4.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent4.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent4.m_iPlayTick = 0;
            l_cMidiEvent4.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent4.m_bData1 = 54;
            l_cMidiEvent4.m_bData2 = 80;
            ref_MidiEventList.Add(l_cMidiEvent4);

            CNOTEEVENT l_cMidiEvent5 = new CNOTEEVENT();
            l_cMidiEvent5.m_bStringNo = in_bStringNo;
            l_cMidiEvent5.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_cMidiEvent5.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent5.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent5.m_iPlayTick = 0;
            l_cMidiEvent5.m_bChannel = l_bSendMidiCh;

            if (l_b6ChannelSet)
            {
                l_cMidiEvent5.m_bData1 = 53;
                // 110 − 20 × string: strings 0 to 5 give 110, 90, 70, 50, 30, 10, the same values
                // readFret sends as controller 0x35 before one-channel note-ons.
                l_cMidiEvent5.m_bData2 = (byte)(110 - 0x14 * in_bStringNo);
            }
            else
            {
                l_cMidiEvent5.m_bData1 = 15;
                l_cMidiEvent5.m_bData2 = 0;
            }
            ref_MidiEventList.Add(l_cMidiEvent5);


            CNOTEEVENT l_cMidiEvent6 = new CNOTEEVENT();
            l_cMidiEvent6.m_bStringNo = in_bStringNo;
            l_cMidiEvent6.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480++;

            l_cMidiEvent6.m_eEventType = MidiPlayState.eControlChange;
            l_cMidiEvent6.m_iPlayTime = in_cPlayTime.m_iLastOutTime++;
            l_cMidiEvent6.m_iPlayTick = 0;
            l_cMidiEvent6.m_bChannel = l_bSendMidiCh;
            l_cMidiEvent6.m_bData1 = 1;
            l_cMidiEvent6.m_bData2 = 0;
            ref_MidiEventList.Add(l_cMidiEvent6);
        }
        //個別送信
        private void BTGmReset_Click(object sender, RoutedEventArgs e)
        {
            // GM reset through the one-shot send path.
            SendMidiSettingMessage(MidiSettingSendState.eGMReset);
        }

        private void BTGsReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SendMidiSettingMessage(MidiSettingSendState.eGSReset);
        }

        private void BTPgChngSend_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reads the program boxes first so the message uses what is on screen, not the values
            // last read at playback.
            ReadProgramChange();
            SendMidiSettingMessage(MidiSettingSendState.eProgramChange);
        }

        private void BTBendRangeSend_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Reads the radio buttons first, since SendBendRange chooses RPN or exclusive by pitch
            // output type.
            ReadPitchOutType();
            SendMidiSettingMessage(MidiSettingSendState.ePitchBend);
        }
        private void BTPolyExpressPlus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Up-only exclusive on every used channel, whatever pitch output type is selected.
            SendMidiSettingMessage(MidiSettingSendState.eGSPitchBendUp);
        }

        private void BTPolyExpressMinus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SendMidiSettingMessage(MidiSettingSendState.eGSPitchBendDown);
        }
        private void BTAllNoteOff_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends the reset set to every used channel.
            SendMidiSettingMessage(MidiSettingSendState.eAllNotOffResetAllController);
        }
        private void BTPHInstrumentSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends nothing unless a PHLegato mode is stored; SetSettingSendEnable only enables
            // this button in those modes.
            SendMidiSettingMessage(MidiSettingSendState.eProminyMultiSetting);
        }


        //GUIからMIDI設定を読み込む
        private void ReadMidiSetting()
        {
            // Pulls every GUI selection into m_cMidiSetting; playback, export and saving call it
            // first so they use what the user sees.
            ReadMidiChannelSetting();
            ReadOpenNoteSetting();
            ReadVelocitySetting();
            ReadPitchOutType();
            ReadProgramChange();
            ReadLookahead();
            ReadTickSetting();
            ReadUnpickedSetting();
        }

        /// <summary>
        /// MIDI設定をGUIに反映する
        /// </summary>
        private void SetMidiSetting()
        {
            // Lookahead and tick-spread controls are hidden, yet their values are still pushed and
            // read.
            LbLookahead.Visibility = System.Windows.Visibility.Hidden;
            ComBLockahead.Visibility = System.Windows.Visibility.Hidden;
            LbTickSpread.Visibility = System.Windows.Visibility.Hidden;
            ComBTickSpread.Visibility = System.Windows.Visibility.Hidden;

            SetMidiChannelSetting();
            SetOpenNoteSetting();
            SetVelocitySetting();
            SetPitchOutType();
            SetProgramChange();
            SetProgramChangeSend();
            SetLookahead();
            SetTickSetting();
            SetUnpickedSetting();
        }

        /// <summary>
        /// Restores every setting group to its own defaults; BtNew calls SetMidiSetting next to
        /// show them.
        /// </summary>
        private void InitMideSetting()
        {
            m_cMidiSetting.m_cStringMidiChannel.init();
            m_cMidiSetting.m_cOpenNoteNumber.init();
            m_cMidiSetting.m_cNumberVelocity.init();
            m_cMidiSetting.m_cPitchOutType.init();
            m_cMidiSetting.m_cProgramChange.init();
            m_cMidiSetting.m_cSendAtStartPlay.init();
            m_cMidiSetting.m_cLookaheadBeatCount.init();
            m_cMidiSetting.m_cStringIntervalSetting.init();
            m_cMidiSetting.m_cUnpickedTick.init();
        }
        //再生中の設定変更をできないようにする。
        private void SetSettingUiEnable(bool in_bEnable)
        {
            // UiSet calls this with false while playing or waiting to stop, so settings that
            // generation reads cannot change mid-playback.
            SetMidi.IsEnabled = in_bEnable;
            ComBSt0MidiCh.IsEnabled = in_bEnable;
            ComBSt1MidiCh.IsEnabled = in_bEnable;
            ComBSt2MidiCh.IsEnabled = in_bEnable;
            ComBSt3MidiCh.IsEnabled = in_bEnable;
            ComBSt4MidiCh.IsEnabled = in_bEnable;
            ComBSt5MidiCh.IsEnabled = in_bEnable;

            ComBSt0NoteNo.IsEnabled = in_bEnable;
            ComBSt1NoteNo.IsEnabled = in_bEnable;
            ComBSt2NoteNo.IsEnabled = in_bEnable;
            ComBSt3NoteNo.IsEnabled = in_bEnable;
            ComBSt4NoteNo.IsEnabled = in_bEnable;
            ComBSt5NoteNo.IsEnabled = in_bEnable;

            RdBPitchChage.IsEnabled = in_bEnable;
            RdBPolyKeyDownOnly.IsEnabled = in_bEnable;
            RdBPolyKeyUpOnly.IsEnabled = in_bEnable;
            RdBPHLegato1Channel.IsEnabled = in_bEnable;
            RdBPHLegato6Channel.IsEnabled = in_bEnable;

            CheckBoxSendProgramBendRangeAtStart.IsEnabled = in_bEnable;

            // Send buttons also depend on the pitch output type.
            SetSettingSendEnable(in_bEnable);

            ComBVelocity0.IsEnabled = in_bEnable;
            ComBVelocity1.IsEnabled = in_bEnable;
            ComBVelocity2.IsEnabled = in_bEnable;
            ComBVelocity3.IsEnabled = in_bEnable;
            ComBVelocity4.IsEnabled = in_bEnable;
            ComBVelocity5.IsEnabled = in_bEnable;
            ComBVelocity6.IsEnabled = in_bEnable;
            ComBVelocity7.IsEnabled = in_bEnable;
            ComBVelocity8.IsEnabled = in_bEnable;

            ComBTickDefaultNo.IsEnabled = in_bEnable;
            ComBUnpickedTick.IsEnabled = in_bEnable;
            ComBLockahead.IsEnabled = in_bEnable;

            BTSequeceRefresh.IsEnabled = in_bEnable;
            BtLoadSL.IsEnabled = in_bEnable;
            BtSaveSMF.IsEnabled = in_bEnable;

            // New is disabled during playback because it clears the lists generation reads.
            BtNew.IsEnabled = in_bEnable;

            // 再生時は、Loop中でもSMF書き出し不可にする
            SetSaveLoopEnable();
        }

        /// <summary>
        /// When enabled, PHLegato modes get only the instrument-setup button and every other mode
        /// the program, bend-range, reset and exclusive buttons; All Notes Off follows the flag
        /// alone.
        /// </summary>
        public void SetSettingSendEnable(bool in_bEnable)
        {
            bool bProgramChangeSendUiEnable = false;
            bool bPoryInstrumentSetUiEnable = false;
            if (in_bEnable == true)
            {
                // Reads the stored type, so RBHammPull_Checked reads the radio buttons before
                // calling this.
                if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType ||
                    EPitchOutType.PHLegato6Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    bPoryInstrumentSetUiEnable = true;
                }
                else
                {
                    bProgramChangeSendUiEnable = true;
                }
            }
            else
            {
                bPoryInstrumentSetUiEnable = false;
                bProgramChangeSendUiEnable = false;
            }

            ComBBankSelMsb.IsEnabled = bProgramChangeSendUiEnable;
            ComBBankSelLsb.IsEnabled = bProgramChangeSendUiEnable;
            ComBProgChangeNo.IsEnabled = bProgramChangeSendUiEnable;
            BTPgChngSend.IsEnabled = bProgramChangeSendUiEnable;

            BTBendRangeSend.IsEnabled = bProgramChangeSendUiEnable;
            BTGmReset.IsEnabled = bProgramChangeSendUiEnable;
            BTGsReset.IsEnabled = bProgramChangeSendUiEnable;
            BTPolyExpressPlus.IsEnabled = bProgramChangeSendUiEnable;
            BTPolyExpressMinus.IsEnabled = bProgramChangeSendUiEnable;
            BTAllNoteOff.IsEnabled = in_bEnable;

            BTSendPHInstrument.IsEnabled = bPoryInstrumentSetUiEnable;
        }

        private void SetSaveLoopEnable()
        {
            // Loop export is allowed only when stopped with a loop set, because MakeListTick480
            // reuses the shared play state.
            PLAYSTATUS l_ePlayStatus = m_cPlayState.m_cPlayStatus.GetPlayStatus();

            //停止中かつループ設定時のみ、ループ範囲のSMF書き出しを有効にする。
            if (PLAYSTATUS.E_STOP == l_ePlayStatus &&
                m_cPlayState.m_LoopStatus.m_bLoop == true)
            {
                BtSaveSMFLoop.IsEnabled = true;
            }
            else
            {
                BtSaveSMFLoop.IsEnabled = false;
            }

            // The caption stays the same; only weight and colour show whether a loop is set.
            if (false == m_cPlayState.m_LoopStatus.m_bLoop)
            {
                BtLoop.Content = "Loop";
                BtLoop.FontWeight = FontWeights.Normal;
                BtLoop.Background = Brushes.Gainsboro;
            }
            else
            {
                BtLoop.Content = "Loop";
                BtLoop.FontWeight = FontWeights.UltraBold;
                BtLoop.Background = Brushes.LightGreen;
            }
        }
        #endregion

        #region "キュー作成・演奏処理"
        /// <summary>
        /// SMF書き出し用に、シーケンス全体またはループ範囲のイベントリストを作成する
        /// </summary>
        /// <param name="in_bAllorLoop">true:シーケンス全体 false:ループ範囲</param>
        private void MakeListTick480(bool in_bAllorLoop)
        {
            // Builds m_cNOTEEVENTs for SaveSmf by running the playback logic of readFret over the
            // whole sequence or the loop, with SMF ticks as the clock. Layout: tempo at tick 0,
            // optional setup from tick 10, music from tick 1920, end events after the range.
            ReadMidiSetting();

            //演奏用ステータス設定
            setDefaultPlayData();

            // Clears any previous stroke direction before the first tick.
            m_cPlayState.m_cStrokeStatus.m_eStroke = STROKEUPDOWN.E_NOSTROKE;

            // Drops leftovers from an earlier build; SaveSmf also clears after writing.
            m_cNOTEEVENTs.Clear();

            //演奏時間初期化
            m_cPlayState.m_cPlayTime.m_iLastOutTime = 1000;
            m_cPlayState.m_cPlayTime.m_iMakeTick480 = 0x00;

            //Set tempo
            List<CNOTEEVENT> l_cMidiEvent = new List<CNOTEEVENT>();
            // Tagged as a control event so it lands in track 0.
            CNOTEEVENT l_cTempoEvent = new CNOTEEVENT();
            l_cTempoEvent.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
            l_cTempoEvent.m_iPlayTick480 = 0;
            l_cTempoEvent.m_eEventType = MidiPlayState.eTempoChange;
            l_cTempoEvent.m_iPlayTime = 0x00;
            l_cTempoEvent.m_iPlayTick = 0x00;
            l_cTempoEvent.m_bChannel = 0;
            l_cTempoEvent.m_bData1 = 0;
            l_cTempoEvent.m_bData2 = 0;
            // One tempo for the whole file, stored ×10 and converted by MakeSmfMessage.
            l_cTempoEvent.m_iTempo10Times = m_cPlayState.m_cTempo.m_iValue10Times;
            l_cMidiEvent.Add(l_cTempoEvent);

            // Setup messages advance the tick by one each from here, staying well before the music
            // at 1920.
            m_cPlayState.m_cPlayTime.m_iMakeTick480 = 10;
            // 再生開始時送信の設定があれば、音源設定を書き出す
            if (m_cMidiSetting.m_cSendAtStartPlay.m_bSend)
            {
                // Same choice of setup as UiCursorSet's start-point path.
                if (EPitchOutType.PHLegato6Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    SendProminyMultiSetting(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);

                    SaveListToEventList(l_cMidiEvent);
                }
                else if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    SendProminySingleSetting(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);

                    // 演奏リストに保存
                    SaveListToEventList(l_cMidiEvent);
                }
                else
                {
                    // Non-PHLegato modes: bank/program and bend range per distinct channel, all on
                    // the control track.
                    SendProgramChange(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                    SendBendRange(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                }
            }
            // 演奏リストに保存
            SaveListToEventList(l_cMidiEvent);
            l_cMidiEvent = null;

            // Music starts one bar in: 48 grid ticks × 40.
            m_cPlayState.m_cPlayTime.m_iMakeTick480 = 48 * 40;
            int l_iStartTick;
            int l_iPastEndTick;
            // true: the whole sequence up to GetSequenceEndTick; false: the loop's tick range from
            // setLoop.
            if (in_bAllorLoop)
            {
                // シーケンス全て
                l_iStartTick = 0x00;
                l_iPastEndTick = this.GetSequenceEndTick();
            }
            else
            {
                // ループ部分のみ
                l_iStartTick = m_cPlayState.m_LoopStatus.m_iStartTick;
                l_iPastEndTick = m_cPlayState.m_LoopStatus.m_iPastEndTick;
            }
            m_cPlayState.m_cPlayTime.m_iMakeTickCount = l_iStartTick;
            // The first tick is read with forward fret update, as at playback start.
            m_cPlayState.m_cPlayTime.m_iLastOutTime = readFret(m_cPlayState.m_cPlayTime, true, true);
            // Each pass moves to the next playable tick; the SMF tick grows by 40 per grid tick,
            // counting non-playable ticks and not skipped ones.
            while (true)
            {
                // 次の演奏Tickへ進める
                int l_iDiffTick = this.GetNextTick(ref m_cPlayState.m_cPlayTime.m_iMakeTickCount);
                // Time is kept in step although SaveSmf ignores it, so readFret's time arithmetic
                // behaves as in playback.
                m_cPlayState.m_cPlayTime.m_iLastOutTime
                  = m_cPlayState.m_cPlayTime.m_iLastOutTime + this.GetTickTimeFromTempo(m_cPlayState.m_cPlayTime.m_iMakeTickCount, l_iDiffTick);
                m_cPlayState.m_cPlayTime.m_iMakeTick480 = m_cPlayState.m_cPlayTime.m_iMakeTick480 + l_iDiffTick * 40;

                //演奏終了判定
                if (l_iPastEndTick <= m_cPlayState.m_cPlayTime.m_iMakeTickCount)
                {
                    //演奏終了キュー依頼
                    List<CNOTEEVENT> l_cMidiEvent2 = new List<CNOTEEVENT>();
                    // Range end: note-offs for every sounding string and the end point, then the
                    // build is complete.
                    this.StopPlayNoteListAdd(m_cPlayState.m_cPlayTime, ref l_cMidiEvent2);
                    this.SetPlayStopListAdd(m_cPlayState.m_cPlayTime, ref l_cMidiEvent2);
                    // 演奏リストに保存
                    SaveListToEventList(l_cMidiEvent2);
                    l_cMidiEvent2 = null;
                    return;
                }

                // Fret updates are not forward here; the state carries on from the previous tick.
                m_cPlayState.m_cPlayTime.m_iLastOutTime = readFret(m_cPlayState.m_cPlayTime, false, true);

            }
        }

        /// <summary>
        /// 現在の演奏Tickのストロークとフレット情報を読み、演奏状態にあわせてMIDIイベントを作成する
        /// in_bSmfOutがtrueならSMF用リストへ、falseなら演奏キューへ登録する
        /// </summary>
        /// <param name="in_cPlayTime"></param>
        /// <returns></returns>
        private int readFret(CPlayTime in_cPlayTime, bool in_bFretUpdateForward, bool in_bSmfOut)
        {
            // Generates every event for the tick at m_iMakeTickCount. For each string in stroke
            // order it parses the cells, looks up the transition and emits note-off, note-on,
            // air-pick, pitch and controller events offset within the strum, updating that
            // string's state. Offsets are clipped to the window before the next stroke starts.
            // Past the grid's last tick it emits stop notes and an end point instead. Live mode
            // also adds a play point so the next UiCursorSet call continues. Returns the possibly
            // shifted last output time.
            List<CNOTEEVENT> readFretList = new List<CNOTEEVENT>();

            // Time length of an air-pick note, from the unpicked length in SMF ticks.
            Int32 l_iSmallestPickDiffTime = GetStrokeDiffTick480TimeFromTempo(m_cMidiSetting.m_cUnpickedTick.m_iTickCount);
            //PHLegato1Channel用の状態記録
            Prominy1ChannelControlStatus prominy1ChannelControlStatus = new Prominy1ChannelControlStatus();

            // Looks ahead to the next playable tick on a copy of the counter, leaving the real one
            // untouched.
            int iPickTickCount = in_cPlayTime.m_iMakeTickCount;
            int iDiffPickTickCount = GetNextTick(ref iPickTickCount);

            // 次の演奏Tickのストローク開始までのTick480
            int iDiffStart480Tick = 0x00;
            int iDiffStartTime = 0x00;
            // Window in SMF ticks until the next stroke's first string sounds; events for this
            // tick are kept before it.
            if (m_FretList.Count > iPickTickCount)
            {
                STROKEUPDOWN l_eDefStrokeType = STROKEUPDOWN.E_NOSTROKE;
                int iPickInterval = GetStringInterval(m_FretList[iPickTickCount].m_sStroke, out l_eDefStrokeType);
                int iPickCount = AnalyzeStrokeEvent(m_FretList[iPickTickCount]);
                // Next stroke's first offset is usually negative because strums are centred: next
                // tick 6 grid ticks away (240) with six picked strings 6 ticks apart gives 240 −
                // 15 = 225.
                iDiffStart480Tick = GetStrokeDiffTick480(iPickInterval, iPickCount, 1);
                iDiffStart480Tick = iDiffPickTickCount * 40 + iDiffStart480Tick;
                if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    // One-channel mode keeps two more SMF ticks clear before the next stroke.
                    iDiffStart480Tick = iDiffStart480Tick - 2;
                }
            }
            else
            {
                // Past the last grid tick the window is one grid tick.
                iDiffStart480Tick = 40;
            }
            // Same window in time units.
            iDiffStartTime = GetStrokeDiffTick480TimeFromTempo(iDiffStart480Tick);

            // Ticks inside the grid are played; the final else handles the step past the last
            // tick.
            if (m_FretList.Count > in_cPlayTime.m_iMakeTickCount)
            {
                // リストからストローク取得
                if (0 == in_cPlayTime.m_iMakeTickCount % 48)
                {

                    // Ticks per beat come from the bar's first tick and feed GetStrokeType's
                    // automatic direction, which is why PlayStart begins at a bar start.
                    m_cPlayState.m_cStrokeStatus.m_iTickCount = m_FretList[in_cPlayTime.m_iMakeTickCount].m_iTickCount;
                }
                STROKEUPDOWN l_eDefStrokeType;
                // ストローク数チェック
                int l_iStrokeCount = AnalyzeStrokeEvent(m_FretList[in_cPlayTime.m_iMakeTickCount]);
                int l_iPickInterval;
                STROKEUPDOWN l_eNowStartStroke;
                // No picked string: no stroke direction, and the default interval is kept.
                if (l_iStrokeCount == 0)
                {
                    l_iPickInterval = m_cMidiSetting.m_cStringIntervalSetting.m_iDefaultNo;
                    l_eNowStartStroke = STROKEUPDOWN.E_NOSTROKE;
                }
                else
                {
                    l_iPickInterval = GetStringInterval(m_FretList[in_cPlayTime.m_iMakeTickCount].m_sStroke, out l_eDefStrokeType);
                    // An explicit D or U wins; otherwise the position within the beat decides.
                    l_eNowStartStroke = GetStrokeType(l_eDefStrokeType, in_cPlayTime.m_iMakeTickCount);
                }
                m_cPlayState.m_cStrokeStatus.m_eStroke = l_eNowStartStroke;
                //ストローク順序カウンター
                int l_bStrokeOrder = 0;
                //弦数分ループ
                for (byte l_bStringNo = 0; l_bStringNo < 6; l_bStringNo++)
                {
                    byte l_bStrokeOrderStringNo;
                    // Up strokes go from string 0 to 5, down and no-stroke from 5 to 0; this order
                    // gives each string its place in the strum.
                    if (STROKEUPDOWN.E_UP == l_eNowStartStroke)
                    {
                        l_bStrokeOrderStringNo = l_bStringNo;
                    }
                    else
                    {
                        l_bStrokeOrderStringNo = (byte)(5 - l_bStringNo);
                    }

                    // 次のフレットを見る
                    byte l_bFretNo = 0;
                    byte l_bPickRight = 9;
                    // Parses the fret cell; the fret becomes 0 when the cell is blank or invalid.
                    FRETEVENT l_FretEvent = this.AnalyzeFretEvent(m_FretList[in_cPlayTime.m_iMakeTickCount].m_sFretPick[l_bStrokeOrderStringNo].m_sFret, ref l_bFretNo);
                    //演奏開始時は前方のフレット押さえを反映する
                    if (in_bFretUpdateForward)
                    {
                        // At playback start, after a loop jump or after a bar change, a hammer
                        // entry is read as a plain fret press, with its fret looked up by
                        // ReadPreviousFretPositon starting at this tick.
                        if ((FRETEVENT.E_FRETON == l_FretEvent) || (FRETEVENT.E_HammFRETON == l_FretEvent))
                        {
                            //前方にフレット押さえを探す
                            l_bFretNo = ReadPreviousFretPositon(in_cPlayTime.m_iMakeTickCount, l_bStrokeOrderStringNo);
                            l_FretEvent = FRETEVENT.E_FRETON;
                        }
                    }
                    //フレット番号なしのミュートは、現在のフレット位置でミュートする
                    if (FRETEVENT.E_MUTE == l_FretEvent)
                    {
                        // A bare M mutes at the fret the string currently holds.
                        l_FretEvent = FRETEVENT.E_MuteFRET;
                        l_bFretNo = m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bFretNo;
                    }
                    //ピックストレングスをセット
                    PICKEVENT l_PickEvent = this.AnalyzePickEvent(m_FretList[in_cPlayTime.m_iMakeTickCount].m_sFretPick[l_bStrokeOrderStringNo].m_sPick, ref l_bPickRight);
                    // A bare M in the pick cell is a mute of strength 1.
                    if (PICKEVENT.E_MUTE == l_PickEvent)
                    {
                        l_PickEvent = PICKEVENT.E_MUTEStrenth;
                        l_bPickRight = 1;
                    }
                    // Hammer and slide handling compares the new fret with the fret of the
                    // sounding note, passed last.
                    FRETPICKEVENT l_FretPick = this.AnalyzeFretPickEvent(l_FretEvent, l_PickEvent, l_bStrokeOrderStringNo, l_bFretNo, m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo);

                    //演奏状態×フレットピック遷移方法＝演奏処理指示
                    FRETNEEDOPERATION l_FrPivot = this.getFretOperation(l_FretPick, m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus);

                    // ストローク演奏順判定
                    bool l_bStrokeCheck;
                    // Only events that strike the string take a place in the strum; in one-channel
                    // mode hammer-ons do too. Others happen exactly at the tick.
                    if (EPLAYEVENTTYPE.E_NOTEON == l_FrPivot.l_ePlayEvent ||
                        EPLAYEVENTTYPE.E_AIRPICK == l_FrPivot.l_ePlayEvent ||
                        EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE == l_FrPivot.l_ePlayEvent)
                    {
                        l_bStrokeCheck = true;
                    }
                    else if (EPLAYEVENTTYPE.E_HAMMNOTEON == l_FrPivot.l_ePlayEvent &&
                                EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                    {
                        l_bStrokeCheck = true;
                    }
                    else
                    {
                        l_bStrokeCheck = false;
                    }
                    int arpeggioTick480Value;
                    int arpeggioTimeValue;
                    if (l_bStrokeCheck)
                    {
                        //演奏順カウント
                        l_bStrokeOrder++;
                        // Offset of this string in the strum: the second of six strings 6 ticks
                        // apart gets 2 × 6 − 21 = −9 SMF ticks.
                        arpeggioTick480Value = this.GetStrokeDiffTick480(l_iPickInterval, l_iStrokeCount, l_bStrokeOrder);
                        arpeggioTimeValue = this.GetStrokeDiffTick480TimeFromTempo(arpeggioTick480Value);
                    }
                    else
                    {
                        arpeggioTick480Value = 0;
                        arpeggioTimeValue = 0;
                    }

                    //ピックの強さからベロシティを決める
                    byte bPickStrenth = (byte)m_cMidiSetting.m_cNumberVelocity.m_iVelocity[l_bPickRight - 1];

                    //弦番号からMIDIチャンネルを探す
                    byte l_bSendMidiCh = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[l_bStrokeOrderStringNo];

                    //ノートオフ演奏イベント必須判定
                    //必要な場合キュー登録
                    if (ENOTEOFFTYPE.E_NOTEOFF == l_FrPivot.l_eNoteOf || ENOTEOFFTYPE.E_DelayOFF == l_FrPivot.l_eNoteOf)
                    {
                        // Ends the note of the previous state; built before the state update
                        // below, so it uses the old note fret.
                        CNOTEEVENT l_cMidiEvent4 = new CNOTEEVENT();

                        l_cMidiEvent4.m_bStringNo = l_bStrokeOrderStringNo;
                        Int32 l_iTick480;
                        Int32 l_iTime;
                        // Within the window a plain note-off lands one tick before the new event
                        // and a delayed one 10 ticks after it, so the notes overlap; beyond the
                        // window it is clipped to just before the next stroke.
                        if (iDiffStart480Tick >= arpeggioTick480Value)
                        {
                            if (ENOTEOFFTYPE.E_NOTEOFF == l_FrPivot.l_eNoteOf)
                            {
                                l_iTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value - 1;
                                l_iTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue - 1;
                            }
                            else
                            {
                                l_iTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value + 10;
                                l_iTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue + 10;
                            }
                        }
                        else
                        {
                            l_iTick480 = in_cPlayTime.m_iMakeTick480 + iDiffStart480Tick - 1;
                            l_iTime = in_cPlayTime.m_iLastOutTime + iDiffStartTime - 1;
                        }
                        l_cMidiEvent4.m_iPlayTick480 = l_iTick480;
                        l_cMidiEvent4.m_iPlayTime = l_iTime;
                        l_cMidiEvent4.m_eEventType = MidiPlayState.eNoteOff;
                        l_cMidiEvent4.m_bChannel = l_bSendMidiCh;
                        // Note number = note fret + open note, e.g. fret 3 on open note 64 gives
                        // 67.
                        l_cMidiEvent4.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStrokeOrderStringNo]);
                        l_cMidiEvent4.m_bData2 = 0;

                        readFretList.Add(l_cMidiEvent4);

                        // Leaving a pitched state also resets pitch at the note-off's time: bend
                        // centre in PitchBend mode, otherwise zero pressure on the old note.
                        if (l_FrPivot.l_bPitch0)
                        {
                            CNOTEEVENT l_cMidiEvent5 = new CNOTEEVENT();
                            l_cMidiEvent5.m_bStringNo = l_bStrokeOrderStringNo;
                            l_cMidiEvent5.m_iPlayTick480 = l_iTick480;
                            l_cMidiEvent5.m_iPlayTime = l_iTime;
                            l_cMidiEvent5.m_bChannel = l_bSendMidiCh;
                            if (EPitchOutType.PitchBend == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                l_cMidiEvent5.m_eEventType = MidiPlayState.ePitchBend;
                                l_cMidiEvent5.m_bData1 = 0x00;
                                l_cMidiEvent5.m_bData2 = 0x40;
                            }
                            else
                            {
                                l_cMidiEvent5.m_eEventType = MidiPlayState.ePolyKeyPress;
                                l_cMidiEvent5.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStrokeOrderStringNo]);
                                l_cMidiEvent5.m_bData2 = 0x00;
                            }
                            readFretList.Add(l_cMidiEvent5);
                        }
                        //PHLegato6Channelのハンマリング・スライド用コントロール
                        if (EPitchOutType.PHLegato6Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                        {
                            // Six-channel mode: hammer and slide note-ons get two controller
                            // messages 8 and 6 ticks before them, controller 0x1F telling slide
                            // (1) from hammer (2).
                            if ((EPLAYEVENTTYPE.E_HAMMNOTEON == l_FrPivot.l_ePlayEvent ||
                              EPLAYEVENTTYPE.E_SLIDENOTEON == l_FrPivot.l_ePlayEvent))
                            {
                                CNOTEEVENT l_cMidiEvent9 = new CNOTEEVENT();
                                l_cMidiEvent9.m_bStringNo = l_bStrokeOrderStringNo;
                                l_cMidiEvent9.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value - 8;
                                l_cMidiEvent9.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue - 8;
                                l_cMidiEvent9.m_eEventType = MidiPlayState.eControlChange;
                                l_cMidiEvent9.m_bChannel = l_bSendMidiCh;
                                l_cMidiEvent9.m_bData1 = 0x2D;
                                l_cMidiEvent9.m_bData2 = 0x00;
                                readFretList.Add(l_cMidiEvent9);

                                CNOTEEVENT l_cMidiEvent7 = new CNOTEEVENT();
                                l_cMidiEvent7.m_bStringNo = l_bStrokeOrderStringNo;
                                l_cMidiEvent7.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value - 6;
                                l_cMidiEvent7.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue - 6;
                                l_cMidiEvent7.m_eEventType = MidiPlayState.eControlChange;
                                l_cMidiEvent7.m_bChannel = l_bSendMidiCh;
                                l_cMidiEvent7.m_bData1 = 0x1F;
                                if (EPLAYEVENTTYPE.E_SLIDENOTEON == l_FrPivot.l_ePlayEvent)
                                {
                                    l_cMidiEvent7.m_bData2 = 01;
                                }
                                else
                                {
                                    l_cMidiEvent7.m_bData2 = 02;
                                }
                                readFretList.Add(l_cMidiEvent7);
                            }
                        }
                    }
                    // フレット情報とピッチ情報を記録しておく
                    prominy1ChannelControlStatus.m_cFretOperationLog6[l_bStrokeOrderStringNo] = l_FrPivot;
                    // Per-string snapshot for the one-channel summary after the loop: operation,
                    // old and new fret, old and new state.
                    prominy1ChannelControlStatus.m_bLastFretNo[l_bStrokeOrderStringNo] = m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo;
                    prominy1ChannelControlStatus.m_bNextFretNo[l_bStrokeOrderStringNo] = l_bFretNo;
                    prominy1ChannelControlStatus.m_sLastPlayStringStatus[l_bStrokeOrderStringNo] = m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus;
                    prominy1ChannelControlStatus.m_sNextPlayStringStatus[l_bStrokeOrderStringNo] = l_FrPivot.l_eNxtSts;
                    // 最小のずらし量を記録
                    if (prominy1ChannelControlStatus.m_iSmallestTick480 > arpeggioTick480Value)
                    {
                        // Earliest strum offset of this tick; one-channel controller messages are
                        // placed relative to it.
                        prominy1ChannelControlStatus.m_iSmallestTick480 = arpeggioTick480Value;
                    }
                    if (prominy1ChannelControlStatus.m_iSmallestTime > arpeggioTimeValue)
                    {
                        prominy1ChannelControlStatus.m_iSmallestTime = arpeggioTimeValue;
                    }
                    //1弦のMIDIチャンネルを記録
                    if (0 == l_bStrokeOrderStringNo)
                    {
                        // One-channel messages use string 0's channel; SetMidiChannelAnd0FretNote
                        // puts all strings on channel 0 in that mode.
                        prominy1ChannelControlStatus.m_b1StringMidiChannel = l_bSendMidiCh;
                    }

                    // -------------------------------------------------
                    // 状態保存
                    // -------------------------------------------------
                    //フレット状態更新
                    if (l_FrPivot.l_bFretUd)
                    {
                        // State is updated before the play step, so note-on and pitch use the new
                        // fret; the note-off above already used the old one.
                        m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bFretNo = l_bFretNo;
                    }
                    //音程状態更新
                    if (l_FrPivot.l_bNoteUd)
                    {
                        // The note fret follows the held fret only when the row says so; pitch
                        // rows leave it alone, so bends are measured from the sounding note.
                        m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo = m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bFretNo;
                    }

                    //演奏処理
                    if (EPLAYEVENTTYPE.E_NOTEON == l_FrPivot.l_ePlayEvent ||
                        EPLAYEVENTTYPE.E_HAMMNOTEON == l_FrPivot.l_ePlayEvent ||
                        EPLAYEVENTTYPE.E_SLIDENOTEON == l_FrPivot.l_ePlayEvent)
                    {
                        // A struck note is played only if it falls inside the window before the
                        // next stroke; otherwise nothing is sent and the string is left OFF.
                        if (iDiffStart480Tick >= arpeggioTick480Value)
                        {
                            // If the negative strum offset would make the time negative, the
                            // shared output time is pushed forward by that amount, moving every
                            // later event with it.
                            if (0 > (in_cPlayTime.m_iLastOutTime + arpeggioTimeValue))
                            {
                                in_cPlayTime.m_iLastOutTime = in_cPlayTime.m_iLastOutTime + Math.Abs(arpeggioTimeValue);
                            }
                            if (EPitchOutType.PHLegato6Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                if (STROKEUPDOWN.E_UP == l_eNowStartStroke || STROKEUPDOWN.E_DOWN == l_eNowStartStroke)
                                {
                                    CNOTEEVENT l_cMidiEventSt = new CNOTEEVENT();
                                    l_cMidiEventSt.m_bStringNo = l_bStrokeOrderStringNo;
                                    // Six-channel strokes: controller 0x3A two ticks before the
                                    // note, 110 for up and 80 for down.
                                    l_cMidiEventSt.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value - 2;
                                    l_cMidiEventSt.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue - 2;
                                    l_cMidiEventSt.m_eEventType = MidiPlayState.eControlChange;
                                    l_cMidiEventSt.m_bChannel = l_bSendMidiCh;
                                    l_cMidiEventSt.m_bData1 = 0x3A;
                                    if (STROKEUPDOWN.E_UP == l_eNowStartStroke)
                                    {
                                        l_cMidiEventSt.m_bData2 = 110; //向きによってストローク強さを調整
                                    }
                                    else
                                    {
                                        l_cMidiEventSt.m_bData2 = 80; //向きによってストローク強さを調整
                                    }
                                    readFretList.Add(l_cMidiEventSt);
                                }
                            }
                            if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                CNOTEEVENT l_csMidiEvent11 = new CNOTEEVENT();
                                l_csMidiEvent11.m_bStringNo = l_bStrokeOrderStringNo;
                                l_csMidiEvent11.m_eEventType = MidiPlayState.eControlChange;
                                l_csMidiEvent11.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value - 1;
                                l_csMidiEvent11.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue - 1;
                                l_csMidiEvent11.m_iPlayTick = 0x00;
                                l_csMidiEvent11.m_bChannel = l_bSendMidiCh;
                                l_csMidiEvent11.m_bData1 = 0x35;
                                // One-channel mode: controller 0x35 one tick before each struck
                                // note, falling 20 per string from 110.
                                l_csMidiEvent11.m_bData2 = (byte)(110 - l_bStrokeOrderStringNo * 0x14);
                                readFretList.Add(l_csMidiEvent11);
                            }
                            CNOTEEVENT l_cMidiEvent11 = new CNOTEEVENT();
                            l_cMidiEvent11.m_bStringNo = l_bStrokeOrderStringNo;
                            l_cMidiEvent11.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value; // フレット遷移が完了した後に、音を鳴らしたい
                            l_cMidiEvent11.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue;
                            l_cMidiEvent11.m_eEventType = MidiPlayState.eNoteOn;
                            l_cMidiEvent11.m_bChannel = l_bSendMidiCh;
                            // Picked notes store their velocity so a later hammer or slide on this
                            // string repeats it.
                            l_cMidiEvent11.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStrokeOrderStringNo]);
                            if (EPLAYEVENTTYPE.E_NOTEON == l_FrPivot.l_ePlayEvent)
                            {
                                //ピッキング時のベロシティを記録
                                m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bFoceNoteOnVelocity = bPickStrenth;
                            }
                            else if (EPLAYEVENTTYPE.E_HAMMNOTEON == l_FrPivot.l_ePlayEvent || EPLAYEVENTTYPE.E_SLIDENOTEON == l_FrPivot.l_ePlayEvent)
                            {
                                //ハンマリング・スライドは、直前のピッキングのベロシティで鳴らす
                                bPickStrenth = m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bFoceNoteOnVelocity;
                            }
                            l_cMidiEvent11.m_bData2 = bPickStrenth;
                            readFretList.Add(l_cMidiEvent11);

                            //演奏状態更新
                            m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus = l_FrPivot.l_eNxtSts;
                        }
                        else
                        {
                            //演奏状態更新
                            m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus = STSTATUS.Z_OFF;
                        }
                    }
                    //Mute演奏処理
                    else if (EPLAYEVENTTYPE.E_AIRPICK == l_FrPivot.l_ePlayEvent ||
                         EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE == l_FrPivot.l_ePlayEvent)
                    {
                        // Air picks must also end their short note before the next strum, so the
                        // usable gap for this string shrinks by the unpicked length.
                        int iAirPickDiffStart480Tick = iDiffStart480Tick - m_cMidiSetting.m_cUnpickedTick.m_iTickCount;

                        // Too late for the window: nothing is sent and the string becomes MUTE.
                        if (iAirPickDiffStart480Tick >= arpeggioTick480Value)
                        {
                            if (0 > (in_cPlayTime.m_iLastOutTime + arpeggioTimeValue))
                            {
                                in_cPlayTime.m_iLastOutTime = in_cPlayTime.m_iLastOutTime + Math.Abs(arpeggioTimeValue);
                            }

                            // Six-channel mode wraps the air pick in controller 1: 64 for a
                            // right-hand mute, 127 otherwise, reset to 0 five ticks after the
                            // note.
                            if (EPitchOutType.PHLegato6Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                CNOTEEVENT l_cMidiEvent12 = new CNOTEEVENT();
                                l_cMidiEvent12.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value - 2;
                                l_cMidiEvent12.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue - 2;
                                l_cMidiEvent12.m_bStringNo = l_bStrokeOrderStringNo;
                                l_cMidiEvent12.m_eEventType = MidiPlayState.eControlChange;
                                l_cMidiEvent12.m_bChannel = l_bSendMidiCh;
                                l_cMidiEvent12.m_bData1 = 0x01; // ミュート
                                if (EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE == l_FrPivot.l_ePlayEvent)

                                {
                                    l_cMidiEvent12.m_bData2 = 64;
                                }
                                else
                                {
                                    l_cMidiEvent12.m_bData2 = 127;
                                }
                                readFretList.Add(l_cMidiEvent12);
                                //ミュートを元に戻す
                                CNOTEEVENT l_cMidiEvent13 = new CNOTEEVENT();
                                l_cMidiEvent13.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value + 5;
                                l_cMidiEvent13.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue + 5;
                                l_cMidiEvent13.m_bStringNo = l_cMidiEvent12.m_bStringNo;
                                l_cMidiEvent13.m_eEventType = l_cMidiEvent12.m_eEventType;
                                l_cMidiEvent13.m_bChannel = l_cMidiEvent12.m_bChannel;
                                l_cMidiEvent13.m_bData1 = l_cMidiEvent12.m_bData1;
                                l_cMidiEvent13.m_bData2 = 0x00;
                                readFretList.Add(l_cMidiEvent13);
                            }
                            // Short note at the muted string's note number with the pick velocity.
                            CNOTEEVENT l_cMidiEvent14 = new CNOTEEVENT();
                            l_cMidiEvent14.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value;
                            l_cMidiEvent14.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue;
                            l_cMidiEvent14.m_eEventType = MidiPlayState.eNoteOn;
                            l_cMidiEvent14.m_bStringNo = l_bStrokeOrderStringNo;
                            l_cMidiEvent14.m_bChannel = l_bSendMidiCh;
                            l_cMidiEvent14.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStrokeOrderStringNo]);
                            l_cMidiEvent14.m_bData2 = bPickStrenth;
                            readFretList.Add(l_cMidiEvent14);
                            //空ピックの音を止める
                            CNOTEEVENT l_cMidiEvent15 = new CNOTEEVENT();
                            // Off after the unpicked length: in SMF ticks directly, in time
                            // through l_iSmallestPickDiffTime.
                            l_cMidiEvent15.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + arpeggioTick480Value + m_cMidiSetting.m_cUnpickedTick.m_iTickCount;
                            l_cMidiEvent15.m_iPlayTime = in_cPlayTime.m_iLastOutTime + arpeggioTimeValue + l_iSmallestPickDiffTime;
                            l_cMidiEvent15.m_eEventType = MidiPlayState.eNoteOff;
                            l_cMidiEvent15.m_bStringNo = l_cMidiEvent14.m_bStringNo;
                            l_cMidiEvent15.m_bChannel = l_cMidiEvent14.m_bChannel;
                            l_cMidiEvent15.m_bData1 = l_cMidiEvent14.m_bData1;
                            l_cMidiEvent15.m_bData2 = 0x00;
                            readFretList.Add(l_cMidiEvent15);

                            //演奏状態更新
                            m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus = l_FrPivot.l_eNxtSts;
                        }
                        else
                        {
                            //演奏状態更新
                            m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus = STSTATUS.Z_MUTE;
                        }
                    }
                    //音程演奏処理
                    else if (EPLAYEVENTTYPE.E_PITCH == l_FrPivot.l_ePlayEvent)
                    {
                        // A pitch change is sent at the tick itself; with the window already
                        // negative it is skipped and the state stays as it was.
                        if (0 <= iDiffStart480Tick)
                        {
                            CNOTEEVENT l_cMidiEvent16 = new CNOTEEVENT();
                            l_cMidiEvent16.m_bStringNo = l_bStrokeOrderStringNo;
                            l_cMidiEvent16.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;
                            l_cMidiEvent16.m_iPlayTime = in_cPlayTime.m_iLastOutTime;
                            l_cMidiEvent16.m_bChannel = l_bSendMidiCh;
                            // PitchBend mode sends a 14-bit bend for the fret difference; other
                            // modes send key pressure on the sounding note scaled from the fret
                            // difference.
                            if (EPitchOutType.PitchBend == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                byte[] bendValue = new byte[2];
                                this.getBendValue(m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo, m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bFretNo, ref bendValue);
                                l_cMidiEvent16.m_eEventType = MidiPlayState.ePitchBend;
                                l_cMidiEvent16.m_bData1 = bendValue[0];
                                l_cMidiEvent16.m_bData2 = bendValue[1];
                            }
                            else
                            {
                                byte bendValue = this.getPolyPressBendValue(m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo, m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bFretNo);
                                l_cMidiEvent16.m_eEventType = MidiPlayState.ePolyKeyPress;
                                l_cMidiEvent16.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStrokeOrderStringNo]);
                                l_cMidiEvent16.m_bData2 = bendValue;
                            }
                            readFretList.Add(l_cMidiEvent16);

                            //演奏状態更新
                            m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus = l_FrPivot.l_eNxtSts;
                        }
                        else
                        {
                            //演奏状態更新
                            m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus = l_FrPivot.l_eNowSts;
                        }
                    }
                    //演奏しない時演奏状態を更新
                    else
                    {
                        //演奏状態更新
                        m_cPlayState.m_sPlayStringStatus[l_bStrokeOrderStringNo].m_sStatus = l_FrPivot.l_eNxtSts;
                    }
                }

                //PHLegato1Channelは、6弦分の状態をまとめて1チャンネルに送信する
                if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    // ストロークありの場合はストロークの向きを送信
                    if (STROKEUPDOWN.E_UP == m_cPlayState.m_cStrokeStatus.m_eStroke ||
                                  STROKEUPDOWN.E_DOWN == m_cPlayState.m_cStrokeStatus.m_eStroke)
                    {
                        // One-channel stroke direction: controller 0x3A on string 0's channel, two
                        // ticks before the earliest strum offset.
                        CNOTEEVENT l_csMidiEvent12 = new CNOTEEVENT();
                        l_csMidiEvent12.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
                        l_csMidiEvent12.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + prominy1ChannelControlStatus.m_iSmallestTick480 - 2;
                        l_csMidiEvent12.m_iPlayTime = in_cPlayTime.m_iLastOutTime + prominy1ChannelControlStatus.m_iSmallestTime - 2;
                        l_csMidiEvent12.m_eEventType = MidiPlayState.eControlChange;
                        l_csMidiEvent12.m_bChannel = prominy1ChannelControlStatus.m_b1StringMidiChannel;
                        l_csMidiEvent12.m_bData1 = 0x3A;
                        if (STROKEUPDOWN.E_UP == m_cPlayState.m_cStrokeStatus.m_eStroke)
                        {
                            l_csMidiEvent12.m_bData2 = 110;
                        }
                        else
                        {
                            l_csMidiEvent12.m_bData2 = 80;
                        }
                        readFretList.Add(l_csMidiEvent12);
                    }

                    // Classifies the whole tick for one-channel mode: any right-mute air pick
                    // wins, then any picked note (no extra controller), then hammer or pull, then
                    // air pick.
                    bool bMultiHamm = false;
                    bool bPickNoteOn = false;
                    bool bMultiHammOrPull = false;
                    bool bMuting = false;
                    bool l_bAirpick = false;
                    // Per string: was it sounding before this tick, and is it changing fret by
                    // hammer or pull.
                    bool[] bNoteOn = new bool[6];
                    bool[] bNoteOff = new bool[6];
                    for (byte l_byteNoteLoop = 0; l_byteNoteLoop < 6; l_byteNoteLoop++)
                    {
                        bNoteOff[l_byteNoteLoop] = false;
                        bNoteOn[l_byteNoteLoop] = false;

                        // A string counts as sounding if it was ON or ONPITCH before this tick.
                        STSTATUS l_eLastSTSSTATUS = prominy1ChannelControlStatus.m_sLastPlayStringStatus[l_byteNoteLoop];
                        if (STSTATUS.Z_ON == l_eLastSTSSTATUS ||
                            STSTATUS.Z_ONPITCH == l_eLastSTSSTATUS)
                        {
                            bNoteOn[l_byteNoteLoop] = true;
                        }

                        FRETNEEDOPERATION l_eLastOperation = prominy1ChannelControlStatus.m_cFretOperationLog6[l_byteNoteLoop];
                        if (EPLAYEVENTTYPE.E_AIRPICKRIGHTMUTE == l_eLastOperation.l_ePlayEvent)
                        {
                            bMuting = true;
                        }
                        else if (EPLAYEVENTTYPE.E_AIRPICK == l_eLastOperation.l_ePlayEvent)
                        {
                            l_bAirpick = true;
                        }
                        // normal演奏
                        else if (EPLAYEVENTTYPE.E_NOTEON == l_eLastOperation.l_ePlayEvent)
                        {
                            bPickNoteOn = true;
                        }
                        else if (EPLAYEVENTTYPE.E_HAMMNOTEON == l_eLastOperation.l_ePlayEvent)
                        {
                            // A higher fret marks a hammer, a lower one a pull; the last such
                            // string in index order decides bMultiHamm, and equal frets mark
                            // nothing.
                            if (prominy1ChannelControlStatus.m_bLastFretNo[l_byteNoteLoop] < prominy1ChannelControlStatus.m_bNextFretNo[l_byteNoteLoop])
                            {
                                bMultiHammOrPull = true;
                                bMultiHamm = true;
                                bNoteOff[l_byteNoteLoop] = true;
                            }
                            else if (prominy1ChannelControlStatus.m_bLastFretNo[l_byteNoteLoop] > prominy1ChannelControlStatus.m_bNextFretNo[l_byteNoteLoop])
                            {
                                bMultiHammOrPull = true;
                                bMultiHamm = false;
                                bNoteOff[l_byteNoteLoop] = true;
                            }
                        }
                    }


                    PHHammOrPullMute phHammOrPullMute;
                    if (bMuting)
                    {
                        phHammOrPullMute = PHHammOrPullMute.eAirPickRightMute;
                    }
                    else if (bPickNoteOn)
                    {
                        phHammOrPullMute = PHHammOrPullMute.eNon;
                    }
                    else if (bMultiHammOrPull)
                    {
                        phHammOrPullMute = PHHammOrPullMute.eHummOrPull;
                    }
                    else if (l_bAirpick)
                    {
                        phHammOrPullMute = PHHammOrPullMute.eAirPick;
                    }
                    else
                    {
                        phHammOrPullMute = PHHammOrPullMute.eNon;
                    }
                    // On/off controller pair around the tick: on at the earliest offset − 2, off
                    // at the mirrored point + 2, so an earliest offset of −15 spans tick − 17 to
                    // tick + 17.
                    if (PHHammOrPullMute.eAirPickRightMute == phHammOrPullMute ||
                        PHHammOrPullMute.eAirPick == phHammOrPullMute ||
                        PHHammOrPullMute.eHummOrPull == phHammOrPullMute)
                    {
                        CNOTEEVENT l_cMidiEventMHpOn = new CNOTEEVENT();
                        l_cMidiEventMHpOn.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
                        l_cMidiEventMHpOn.m_eEventType = MidiPlayState.eControlChange;
                        l_cMidiEventMHpOn.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + prominy1ChannelControlStatus.m_iSmallestTick480 - 2;
                        l_cMidiEventMHpOn.m_iPlayTime = in_cPlayTime.m_iLastOutTime + prominy1ChannelControlStatus.m_iSmallestTime - 2;

                        l_cMidiEventMHpOn.m_bChannel = prominy1ChannelControlStatus.m_b1StringMidiChannel;
                        // Hammer or pull uses controller 0x0F, 40 for hammer and 80 for pull;
                        // mutes use controller 1, 64 for a right mute and 127 for an air pick.
                        if (PHHammOrPullMute.eHummOrPull == phHammOrPullMute)
                        {
                            l_cMidiEventMHpOn.m_bData1 = 0x0F; //Hmmメーター
                            if (bMultiHamm)
                            {
                                l_cMidiEventMHpOn.m_bData2 = 40; //強さを調整
                            }
                            else
                            {
                                l_cMidiEventMHpOn.m_bData2 = 80; //強さを調整
                            }
                        }
                        else
                        {
                            l_cMidiEventMHpOn.m_bData1 = 0x01; //Muteメーター
                            if (PHHammOrPullMute.eAirPickRightMute == phHammOrPullMute)
                            {
                                l_cMidiEventMHpOn.m_bData2 = 64; //強さを調整
                            }
                            else
                            {
                                l_cMidiEventMHpOn.m_bData2 = 127; //強さを調整
                            }
                        }
                        readFretList.Add(l_cMidiEventMHpOn);

                        CNOTEEVENT l_cMidiEventMHpOff = new CNOTEEVENT();
                        l_cMidiEventMHpOff.m_bStringNo = l_cMidiEventMHpOn.m_bStringNo;
                        l_cMidiEventMHpOff.m_eEventType = l_cMidiEventMHpOn.m_eEventType;
                        l_cMidiEventMHpOff.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 - prominy1ChannelControlStatus.m_iSmallestTick480 + 2;
                        l_cMidiEventMHpOff.m_iPlayTime = in_cPlayTime.m_iLastOutTime - prominy1ChannelControlStatus.m_iSmallestTime + 2;
                        l_cMidiEventMHpOff.m_bChannel = l_cMidiEventMHpOn.m_bChannel;
                        l_cMidiEventMHpOff.m_bData1 = l_cMidiEventMHpOn.m_bData1;
                        l_cMidiEventMHpOff.m_bData2 = 0x00;
                        readFretList.Add(l_cMidiEventMHpOff);
                    }

                    // On a hammer/pull tick, strings that were sounding but kept their fret are
                    // stopped with a short note from m_StringStopNoteNoList (125 down to 120 by
                    // string), timed like the controller pair.
                    if (PHHammOrPullMute.eHummOrPull == phHammOrPullMute)
                    {
                        //ハンマリング・プリングしない鳴っている弦は止める
                        for (byte l_byteNoteLoop = 0; l_byteNoteLoop < 6; l_byteNoteLoop++)
                        {
                            if (bNoteOn[l_byteNoteLoop] && !bNoteOff[l_byteNoteLoop])
                            {
                                CNOTEEVENT l_cMidiEvent22On = new CNOTEEVENT();
                                l_cMidiEvent22On.m_bStringNo = l_byteNoteLoop;
                                l_cMidiEvent22On.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 + prominy1ChannelControlStatus.m_iSmallestTick480 - 2;
                                l_cMidiEvent22On.m_iPlayTime = in_cPlayTime.m_iLastOutTime + prominy1ChannelControlStatus.m_iSmallestTime - 2;
                                l_cMidiEvent22On.m_eEventType = MidiPlayState.eNoteOn;
                                l_cMidiEvent22On.m_bChannel = prominy1ChannelControlStatus.m_b1StringMidiChannel;
                                l_cMidiEvent22On.m_bData1 = m_StringStopNoteNoList[l_byteNoteLoop];
                                l_cMidiEvent22On.m_bData2 = 0x7F;
                                readFretList.Add(l_cMidiEvent22On);

                                CNOTEEVENT l_cMidiEvent22Off = new CNOTEEVENT();
                                l_cMidiEvent22Off.m_bStringNo = l_cMidiEvent22On.m_bStringNo;
                                l_cMidiEvent22Off.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480 - prominy1ChannelControlStatus.m_iSmallestTick480 + 2;
                                l_cMidiEvent22Off.m_iPlayTime = in_cPlayTime.m_iLastOutTime - prominy1ChannelControlStatus.m_iSmallestTime + 2;
                                l_cMidiEvent22Off.m_eEventType = MidiPlayState.eNoteOff;
                                l_cMidiEvent22Off.m_bChannel = l_cMidiEvent22On.m_bChannel;
                                l_cMidiEvent22Off.m_bData1 = l_cMidiEvent22On.m_bData1;
                                l_cMidiEvent22Off.m_bData2 = 0x00;
                                readFretList.Add(l_cMidiEvent22Off);
                            }
                        }
                    }
                }
            }
            //シーケンスの終端
            else
            {
                // Past the last grid tick: stop sounding strings and append the end point.
                this.StopPlayNoteListAdd(in_cPlayTime, ref readFretList);

                this.SetPlayStopListAdd(in_cPlayTime, ref readFretList);
            }

            // Decides whether to add a play point: always when events were made, otherwise only if
            // the next stroke does not start before this tick.
            bool bPlayStepEnable = false;
            if (readFretList.Count == 0x00)
            {
                int tmpTickCounter = in_cPlayTime.m_iMakeTickCount;
                int tmpNextPickInterval = 0x00;
                int tmpNextPickCount = 0x00;
                // Next tick with picked strings, or the grid end, with its interval and pick
                // count.
                int tmpNextPlayTick = this.GetNextPlayTick(ref tmpTickCounter, ref tmpNextPickInterval, ref tmpNextPickCount);
                int iDiffStart480Tick2 = this.GetStrokeDiffTick480(tmpNextPickInterval, tmpNextPickCount, 1);
                iDiffStart480Tick2 = tmpNextPlayTick * 40 + iDiffStart480Tick2;
                if (0 <= iDiffStart480Tick2)
                {
                    bPlayStepEnable = true;
                }
            }
            else
            {
                bPlayStepEnable = true;
            }
            // Play points exist only in live mode; UiCursorSet uses their arrival to generate
            // further ahead.
            if (false == in_bSmfOut)
            {
                if (bPlayStepEnable)
                {
                    CNOTEEVENT l_csMidiEvent10 = new CNOTEEVENT();
                    l_csMidiEvent10.m_bStringNo = CNOTEEVENT.msc_bControlEvent;
                    l_csMidiEvent10.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;
                    l_csMidiEvent10.m_iPlayTime = in_cPlayTime.m_iLastOutTime;
                    l_csMidiEvent10.m_eEventType = MidiPlayState.ePlayPoint;
                    // The play point carries this grid tick, which UiCursorSet receives as the
                    // position.
                    l_csMidiEvent10.m_iPlayTick = in_cPlayTime.m_iMakeTickCount;
                    readFretList.Add(l_csMidiEvent10);
                }
            }
            // SMF events go to m_cNOTEEVENTs sorted by tick, live events to the wrapper's queue
            // sorted by time.
            if (in_bSmfOut)
            {
                // 演奏リストに保存
                this.SaveListToEventList(readFretList);
            }
            else
            {
                //演奏指示
                this.SaveListToQue(readFretList);
            }
            readFretList = null;
            // May differ from the time passed in if a negative strum offset pushed it forward.
            return in_cPlayTime.m_iLastOutTime;
        }
        #endregion

        #region "再生・停止処理"
        /// <summary>
        /// 演奏位置イベント受信時のカーソル更新と、先読みの演奏キュー作成
        /// </summary>
        private void UiCursorSet(MidiPlayState in_ePlayEventType, Int32 in_PlayTick)
        {
            // UI-thread handler for each event the wrapper reports: moves the cursor and bar
            // highlight, completes stops, and on beat-aligned positions generates ticks until the
            // queue reaches the lookahead margin past the reported position.
            int iDiffTick;

            // 演奏位置通知イベント
            if (MidiPlayState.eStartPoint <= in_ePlayEventType)
            {
                //カーソルを演奏位置に移動
                if (0 <= in_PlayTick)
                {
                    // With scroll-follow on, the grid scrolls only when the row is off screen;
                    // otherwise the selection moves without scrolling.
                    if (m_cPlayState.m_boolScroll.m_bIsEnableScroll == true)
                    {
                        // 演奏位置が表示外になったら、スクロールして追従する。
                        if (false == IsInViewPort(DGFret, in_PlayTick))
                        {
                            //カーソルを移動させる
                            DataGridMoveCell(DGBeat, in_PlayTick, true);
                        }
                        else
                        {
                            DataGridMoveCell(DGBeat, in_PlayTick, false);
                        }
                    }
                    else
                    {
                        DataGridMoveCell(DGBeat, in_PlayTick, false);
                    }
                }
                // Bar highlight changes only at bar starts; the -1 of one-shot sends never
                // matches.
                if (0 == (in_PlayTick % 48))
                {
                    this.DGBarSetPlayBar(in_PlayTick / 48);
                }
                // End point reached: clear reservations, set STOP (stopping the timer) and close
                // the device.
                if (MidiPlayState.eEndPoint == in_ePlayEventType)
                {
                    m_cPlayState.m_cOperationReserve.InitCommand();
                    SetPlayStatus(PLAYSTATUS.E_STOP);
                    midiWrap.CloseMidiOutDevice();
                }
                else if (OPERATIONCOMMAND.eStop == m_cPlayState.m_cOperationReserve.m_eCommand)
                {
                    // A reserved stop queues note-offs for sounding strings and the end point;
                    // that end point's return completes the stop.
                    List<CNOTEEVENT> l_cMidiEvent2 = new List<CNOTEEVENT>();
                    m_cPlayState.m_cOperationReserve.InitCommand();
                    this.StopPlayNoteListAdd(m_cPlayState.m_cPlayTime, ref l_cMidiEvent2);
                    this.SetPlayStopListAdd(m_cPlayState.m_cPlayTime, ref l_cMidiEvent2);
                    this.SaveListToQue(l_cMidiEvent2);
                    l_cMidiEvent2 = null;
                }
                //拍のタイミングでフレット情報と送信情報更新
                else if (0 == (in_PlayTick % 12))
                {
                    // Generation happens only on beat-aligned positions; other play points only
                    // move the cursor.
                    bool bFretUpdateForward = false;

                    // Start point: optional setup messages first, then the start tick is generated
                    // with forward fret update.
                    if (MidiPlayState.eStartPoint == in_ePlayEventType)
                    {
                        //演奏開始時は、音源設定を送ってから、演奏開始位置のフレット情報を読み込む。
                        if (m_cMidiSetting.m_cSendAtStartPlay.m_bSend)
                        {
                            if (EPitchOutType.PHLegato6Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                List<CNOTEEVENT> l_cMidiEvent = new List<CNOTEEVENT>();
                                this.SendProminyMultiSetting(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                                this.SaveListToQue(l_cMidiEvent);
                                l_cMidiEvent = null;
                            }
                            else if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                List<CNOTEEVENT> l_cMidiEvent = new List<CNOTEEVENT>();
                                this.SendProminySingleSetting(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                                this.SaveListToQue(l_cMidiEvent);
                                l_cMidiEvent = null;
                            }
                            else
                            {
                                List<CNOTEEVENT> l_cMidiEvent = new List<CNOTEEVENT>();
                                this.SendProgramChange(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                                this.SendBendRange(m_cPlayState.m_cPlayTime, ref l_cMidiEvent);
                                this.SaveListToQue(l_cMidiEvent);
                                l_cMidiEvent = null;
                            }
                        }
                        // Generation continues from the tick the start point carried, set by
                        // PlayStart to a bar start.
                        m_cPlayState.m_cPlayTime.m_iMakeTickCount = in_PlayTick;
                        // Ten time units of gap before the first musical events.
                        m_cPlayState.m_cPlayTime.m_iLastOutTime = m_cPlayState.m_cPlayTime.m_iLastOutTime + 10;
                        bFretUpdateForward = true;
                        m_cPlayState.m_cPlayTime.m_iLastOutTime = readFret(m_cPlayState.m_cPlayTime, bFretUpdateForward, false);
                    }

                    // Only while playing, and only if generation has not fallen behind the
                    // reported position.
                    if ((PLAYSTATUS.E_PLAY == m_cPlayState.m_cPlayStatus.GetPlayStatus()) &&
                                  m_cPlayState.m_cPlayTime.m_iMakeTickCount >= in_PlayTick)
                    {
                        while (true)
                        {
                            bFretUpdateForward = false;
                            //演奏位置から先読み分だけキューを作成する
                            int l_iMarginTickAtPlayPointTick = this.GetMarginTickAtPlayPointTick(in_PlayTick);
                            if (l_iMarginTickAtPlayPointTick <= (m_cPlayState.m_cPlayTime.m_iMakeTickCount - in_PlayTick))
                            {
                                break;
                            }
                            int l_iNowTick = m_cPlayState.m_cPlayTime.m_iMakeTickCount;
                            // Moves to the next playable tick; iDiffTick counts the ticks passed,
                            // non-playable ones included.
                            iDiffTick = GetNextTick(ref m_cPlayState.m_cPlayTime.m_iMakeTickCount);

                            //ループ終端ならループ先頭に戻る
                            if ((m_cPlayState.m_LoopStatus.m_bLoop == true) &&
                                (m_cPlayState.m_LoopStatus.m_iPastEndTick == m_cPlayState.m_cPlayTime.m_iMakeTickCount))
                            {
                                // Loop end reached: jump back and read with forward update; the
                                // reference position moves too, so the margin is measured from the
                                // loop start.
                                in_PlayTick = m_cPlayState.m_LoopStatus.m_iStartTick;
                                m_cPlayState.m_cPlayTime.m_iMakeTickCount = in_PlayTick;
                                bFretUpdateForward = true;
                            }

                            // Reserved bar changes and the end check apply only at bar starts.
                            if (0 == m_cPlayState.m_cPlayTime.m_iMakeTickCount % 48)
                            {
                                // A bar double-clicked during playback takes effect here, at the
                                // next bar boundary generated.
                                if (OPERATIONCOMMAND.eTickChange == m_cPlayState.m_cOperationReserve.m_eCommand)
                                {
                                    // 指定された小節へ演奏位置を変更
                                    in_PlayTick = m_cPlayState.m_cOperationReserve.m_iTick;
                                    m_cPlayState.m_cPlayTime.m_iMakeTickCount = in_PlayTick;
                                    m_cPlayState.m_cOperationReserve.InitCommand();
                                    bFretUpdateForward = true;
                                }
                                //演奏終了処理
                                if ((m_cPlayState.m_LoopStatus.m_bLoop == false) &&
                                    (this.GetSequenceEndTick() <= m_cPlayState.m_cPlayTime.m_iMakeTickCount))
                                {
                                    // 演奏終了
                                    this.PlayStop();
                                    // PlayStop only reserves; the stop itself is queued on the
                                    // next position event.
                                    return;
                                }
                            }

                            // Time advances from the tick before the step, so rounding uses the
                            // real previous position even after a jump.
                            m_cPlayState.m_cPlayTime.m_iLastOutTime = m_cPlayState.m_cPlayTime.m_iLastOutTime + this.GetTickTimeFromTempo(l_iNowTick, iDiffTick);
                            m_cPlayState.m_cPlayTime.m_iLastOutTime = readFret(m_cPlayState.m_cPlayTime, bFretUpdateForward, false);
                        }
                    }

                }
            }
            // 想定外のイベントはログに出しておく
            else
            {
                // Event types ordered before eStartPoint are not position reports and are only
                // traced.
                Trace.WriteLine(string.Format("UiCursorSet Event Error :EventType:{0} PlayTick:{1}", in_ePlayEventType.ToString(), in_PlayTick));
            }
        }

        /// <summary>
        /// 鳴っている弦を止めるイベントリストを作成
        /// </summary>
        private void StopPlayNoteListAdd(CPlayTime in_cPlayTime, ref List<CNOTEEVENT> ref_MidiEventList)
        {
            // Ends every sounding string at the current SMF tick, one time unit apart, resets
            // pitch for pitched strings, and sets all six strings to OFF.
            for (byte bStringNo = 0; bStringNo < 6; bStringNo++)
            {

                // Strings in MUTE or OFF get no events but are still set to OFF.
                STSTATUS l_sNowStSts = m_cPlayState.m_sPlayStringStatus[bStringNo].m_sStatus;
                //音を鳴らす系は演奏停止処理のキュー登録が入る
                if (STSTATUS.Z_ON == l_sNowStSts ||
                    STSTATUS.Z_ONPITCH == l_sNowStSts)
                {
                    CNOTEEVENT l_cMidiEvent23 = new CNOTEEVENT();

                    l_cMidiEvent23.m_bStringNo = bStringNo;
                    l_cMidiEvent23.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;

                    // Post-increment gives each stop message its own time.
                    l_cMidiEvent23.m_iPlayTime = in_cPlayTime.m_iLastOutTime++; //1msずつ時間をずらす
                    l_cMidiEvent23.m_eEventType = MidiPlayState.eNoteOff;
                    l_cMidiEvent23.m_bChannel = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[bStringNo];

                    //NoteOFFは、演奏しているフレット位置で決まる
                    l_cMidiEvent23.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[bStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[bStringNo]);
                    l_cMidiEvent23.m_bData2 = 0;
                    ref_MidiEventList.Add(l_cMidiEvent23);
                }
                //ピッチベンド
                if (STSTATUS.Z_ONPITCH == l_sNowStSts)
                {
                    // PolyEx modes clear key pressure on the sounding note; the other modes
                    // recentre pitch bend.
                    if (m_cMidiSetting.m_cPitchOutType.m_bPitchOutType == EPitchOutType.PolyExUpOnly ||
                        m_cMidiSetting.m_cPitchOutType.m_bPitchOutType == EPitchOutType.PolyExDownOnly)
                    {
                        CNOTEEVENT l_cMidiEvent24 = new CNOTEEVENT();

                        l_cMidiEvent24.m_bStringNo = bStringNo;
                        l_cMidiEvent24.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;

                        l_cMidiEvent24.m_iPlayTime = in_cPlayTime.m_iLastOutTime++; //1msずつ時間をずらす
                        l_cMidiEvent24.m_eEventType = MidiPlayState.ePolyKeyPress;
                        l_cMidiEvent24.m_bChannel = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[bStringNo];
                        l_cMidiEvent24.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[bStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[bStringNo]);
                        l_cMidiEvent24.m_bData2 = 0x00;
                        ref_MidiEventList.Add(l_cMidiEvent24);
                    }
                    else
                    {
                        CNOTEEVENT l_cMidiEvent24 = new CNOTEEVENT();

                        l_cMidiEvent24.m_bStringNo = bStringNo;
                        l_cMidiEvent24.m_iPlayTick480 = in_cPlayTime.m_iMakeTick480;

                        l_cMidiEvent24.m_iPlayTime = in_cPlayTime.m_iLastOutTime++; //1msずつ時間をずらす
                        l_cMidiEvent24.m_eEventType = MidiPlayState.ePitchBend;
                        l_cMidiEvent24.m_bChannel = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[bStringNo];
                        l_cMidiEvent24.m_bData1 = (byte)(m_cPlayState.m_sPlayStringStatus[bStringNo].m_bNoteOnFretNo + m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[bStringNo]);
                        l_cMidiEvent24.m_bData1 = 0x00; //ピッチベンド中央値の下位
                        l_cMidiEvent24.m_bData2 = 0x40; //ピッチベンド中央値の上位
                        ref_MidiEventList.Add(l_cMidiEvent24);
                    }
                }
                //演奏状態をOFFにする
                m_cPlayState.m_sPlayStringStatus[bStringNo].m_sStatus = STSTATUS.Z_OFF;
            }
        }

        /// <summary>
        /// Walks back from the given tick over playable ticks only and returns the fret of the
        /// first fret, hammer, mute-with-fret or slide entry on the string; returns 0 when tick 0
        /// is reached without one or when the tick or string is out of range.
        /// </summary>
        private byte ReadPreviousFretPositon(int inIndicated_Tick, byte in_StringNo)
        {

            byte bFretNo = 0x00;
            if (m_FretList.Count > inIndicated_Tick &&
                5 >= in_StringNo)
            {
                for (int Tick = inIndicated_Tick; 0 <= Tick; Tick--)
                {
                    if (m_FretList[Tick].m_iTickPlayStatus == 0)
                    {
                        FRETEVENT l_FretEvent = this.AnalyzeFretEvent(m_FretList[Tick].m_sFretPick[in_StringNo].m_sFret, ref bFretNo);
                        if ((FRETEVENT.E_FRETON == l_FretEvent) ||
                            (FRETEVENT.E_HammFRETON == l_FretEvent) ||
                            (FRETEVENT.E_MuteFRET == l_FretEvent) ||
                            (FRETEVENT.E_SlideFRETON == l_FretEvent))
                        {
                            break;
                        }
                        else if (0 == Tick)
                        {
                            // 先頭まで見つからなかった
                            bFretNo = 0x00;
                            break;
                        }
                    }
                }
            }

            return bFretNo;
        }

        /// <summary>
        /// ストローク文字列から弦間隔番号とストローク方向(D/U)を取得する
        /// 指定がなければ既定の弦間隔番号と自動判定
        /// </summary>
        /// <param name="in_StrokeString"></param>
        /// <returns></returns>
        private int GetStringInterval(string in_StrokeString, out STROKEUPDOWN out_eDefStrokeType)
        {
            // Reads at most the first two characters of the stroke cell, in any case: D or U sets
            // the direction, a digit sets the interval index. "d3" gives down and 3, "7" gives
            // automatic and 7, blank gives the default.
            int Value = m_cMidiSetting.m_cStringIntervalSetting.m_iDefaultNo;
            out_eDefStrokeType = STROKEUPDOWN.E_AUTO;
            if (0 != in_StrokeString.Length)
            {
                int i = 0;
                in_StrokeString = in_StrokeString.ToUpper();

                foreach (char l_cChar in in_StrokeString)
                {
                    if ('D' == l_cChar)
                    {
                        out_eDefStrokeType = STROKEUPDOWN.E_DOWN;
                    }
                    else if ('U' == l_cChar)
                    {
                        out_eDefStrokeType = STROKEUPDOWN.E_UP;
                    }
                    else
                    {
                        string l_cString = Convert.ToString(l_cChar);
                        int l_iValue;
                        if (Int32.TryParse(l_cString, out l_iValue))
                        {
                            Value = l_iValue;
                        }
                    }
                    i++;
                    // Later characters are ignored, so "D12" gives interval 1.
                    if (2 <= i)
                    {
                        break;
                    }
                }
            }

            return Value;
        }
        /// <summary>
        /// Counts strings taking part in the strum: any non-blank pick cell, and in one-channel
        /// mode also fret cells starting with H, P or S.
        /// </summary>
        private int AnalyzeStrokeEvent(FretItem in_cTickFretItem)
        {
            int iRunReadStringCount = 0;
            string strPick;
            string strFret;
            for (byte l_bStrokeCounter = 0; l_bStrokeCounter < 6; l_bStrokeCounter++)
            {
                bool bAddStroke = false;
                strPick = in_cTickFretItem.m_sFretPick[l_bStrokeCounter].m_sPick.Trim().ToUpper();
                strFret = in_cTickFretItem.m_sFretPick[l_bStrokeCounter].m_sFret.Trim().ToUpper();

                if (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                {
                    if (strFret.StartsWith("H") | strFret.StartsWith("P") | strFret.StartsWith("S"))
                    {
                        bAddStroke = true;
                    }
                }
                if (0 < strPick.Length)
                {
                    bAddStroke = true;
                }
                if (bAddStroke)
                {
                    iRunReadStringCount++;
                }
            }

            return (iRunReadStringCount);
        }

        /// <summary>
        /// ピック列の文字列を解析する（数字:ピック強さ、M:ミュート、空白:なし）
        /// </summary>
        /// <param name="in_String"></param>
        /// <returns></returns>
        private PICKEVENT AnalyzePickEvent(string in_String, ref byte out_bStrenth)
        {
            // Pick cell rules: a digit 1 to 9 picks at that strength; M with 1 to 9 mutes at that
            // strength; M otherwise mutes at strength 1; anything else, 0 and blank included, is
            // no pick with strength 1.
            PICKEVENT l_eRetPickEvent;

            sbyte l_SByte1 = -1;
            sbyte l_SByte2 = -1;

            in_String = in_String.Trim().ToUpper();
            if (!SByte.TryParse(in_String, out l_SByte1))
            {
                l_SByte1 = -1;
            }
            // Parse of the text after the first character, e.g. "M4" yields 4; single characters
            // leave -1.
            if ((2 <= in_String.Length) && (!SByte.TryParse(in_String.Substring(1), out l_SByte2)))
            {
                l_SByte2 = -1;
            }

            if (true == in_String.StartsWith("M"))
            {
                if ((0 < l_SByte2) && (9 >= l_SByte2))
                {
                    l_eRetPickEvent = PICKEVENT.E_MUTEStrenth;
                    out_bStrenth = (byte)l_SByte2;
                }
                else
                {
                    l_eRetPickEvent = PICKEVENT.E_MUTE;
                    out_bStrenth = 0x01;
                }
            }
            else if ((0 < l_SByte1) && (9 >= l_SByte1))
            {
                l_eRetPickEvent = PICKEVENT.E_PICK;
                out_bStrenth = (byte)l_SByte1;
            }
            else
            {
                l_eRetPickEvent = PICKEVENT.E_NON;
                out_bStrenth = 0x01;
            }
            return (l_eRetPickEvent);
        }

        /// <summary>
        /// フレット列の文字列を解析する（数字:フレット、M:ミュート、H/P:ハンマリング・プリング、S:スライド）
        /// </summary>
        /// <param name="in_String"></param>
        /// <returns></returns>
        private FRETEVENT AnalyzeFretEvent(string in_String, ref byte ref_bFretNo)
        {
            // Fret cell rules: a number is a fret; M alone is a mute at the current fret; M with n
            // a mute at fret n; H or P with n a hammer or pull to n; S with n a slide to n. A fret
            // outside 0 to 24, a blank cell or a letter without a valid number gives E_NON with
            // fret 0.
            FRETEVENT l_eRetFretEvent;

            sbyte l_SByte1 = -1;
            sbyte l_SByte2 = -1;
            in_String = in_String.Trim().ToUpper();
            if (!SByte.TryParse(in_String, out l_SByte1))
            {
                l_SByte1 = -1;
            }
            if ((2 <= in_String.Length) && (!SByte.TryParse(in_String.Substring(1), out l_SByte2)))
            {
                l_SByte2 = -1;
            }

            sbyte l_sRetFretNo;

            if (true == in_String.StartsWith("M"))
            {
                // No number after M: a bare mute, whose fret readFret replaces with the string's
                // current one.
                if (0 > l_SByte2)
                {
                    l_eRetFretEvent = FRETEVENT.E_MUTE;
                    l_sRetFretNo = 0x00;
                }
                else
                {
                    l_eRetFretEvent = FRETEVENT.E_MuteFRET;
                    l_sRetFretNo = l_SByte2;
                }
            }
            else if ((true == in_String.StartsWith("H")) ||
                     (true == in_String.StartsWith("P")))
            {
                l_eRetFretEvent = FRETEVENT.E_HammFRETON;
                l_sRetFretNo = l_SByte2;
            }
            else if ((true == in_String.StartsWith("S")))
            {
                l_eRetFretEvent = FRETEVENT.E_SlideFRETON;
                l_sRetFretNo = l_SByte2;
            }
            else
            {
                l_eRetFretEvent = FRETEVENT.E_FRETON;
                l_sRetFretNo = l_SByte1;
            }
            //フレット番号が範囲内か確認
            if ((0 <= l_sRetFretNo) && (24 >= l_sRetFretNo))
            {
                ref_bFretNo = (byte)l_sRetFretNo;
            }
            else
            {
                //エラーの時は無条件演奏しない
                l_eRetFretEvent = FRETEVENT.E_NON;
                ref_bFretNo = 0x00;
            }
            return (l_eRetFretEvent);
        }

        /// <summary>
        /// フレットイベントとピックイベントから、フレットピックイベントを決める
        /// </summary>
        private FRETPICKEVENT AnalyzeFretPickEvent(FRETEVENT in_eFretEvent, PICKEVENT in_ePickEvent, byte l_bSlideStringNo, byte in_bReadFretNo, byte in_bNowFretNo)
        {
            // Combines fret and pick events. A pick turns a fret, hammer or slide entry into
            // fret-and-pick, and a pick mute into a right mute. Without a pick, hammers and slides
            // depend on the pitch output type and on whether the new fret lies above the sounding
            // note's fret.
            FRETPICKEVENT l_eFretPickEvent;
            switch (in_eFretEvent)
            {
                case FRETEVENT.E_FRETON:
                    switch (in_ePickEvent)
                    {
                        case PICKEVENT.E_PICK:
                            l_eFretPickEvent = FRETPICKEVENT.E_FRETONandPICK;
                            break;
                        case PICKEVENT.E_MUTE:
                        case PICKEVENT.E_MUTEStrenth:
                            l_eFretPickEvent = FRETPICKEVENT.E_FRETONandRightMUTE;
                            break;
                        default:
                            //フレット番号だけあって、ピック弾いていない時はフレット情報だけ
                            l_eFretPickEvent = FRETPICKEVENT.E_FRETON;
                            break;
                    }
                    break;
                case FRETEVENT.E_HammFRETON:
                case FRETEVENT.E_SlideFRETON:
                    switch (in_ePickEvent)
                    {
                        case PICKEVENT.E_PICK:
                            l_eFretPickEvent = FRETPICKEVENT.E_FRETONandPICK;
                            break;
                        case PICKEVENT.E_MUTE:
                        case PICKEVENT.E_MUTEStrenth:
                            l_eFretPickEvent = FRETPICKEVENT.E_FRETONandRightMUTE;
                            break;
                        default:

                            //ピッチの出力方法によって、ハンマリング・スライドの扱いを変える
                            switch (m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
                            {
                                // One-channel mode always plays hammers and slides as new notes.
                                case EPitchOutType.PHLegato1Channel:
                                    l_eFretPickEvent = FRETPICKEVENT.E_HammFRETONForce;
                                    break;
                                // Six-channel mode keeps slide and hammer apart, so readFret can
                                // send the matching controller.
                                case EPitchOutType.PHLegato6Channel:
                                    if (FRETEVENT.E_SlideFRETON == in_eFretEvent)
                                    {
                                        l_eFretPickEvent = FRETPICKEVENT.E_SlideFRETONPH;
                                    }
                                    else
                                    {
                                        l_eFretPickEvent = FRETPICKEVENT.E_HammFRETONPH;
                                    }
                                    break;
                                // Up-only: a lower or equal fret cannot be bent, so it is forced
                                // as a new note (sounding 5, target 3); a higher fret becomes a
                                // pitch change.
                                case EPitchOutType.PolyExUpOnly:
                                    if (in_bReadFretNo <= in_bNowFretNo)
                                    {
                                        l_eFretPickEvent = FRETPICKEVENT.E_HammFRETONForce;
                                    }
                                    else
                                    {
                                        l_eFretPickEvent = FRETPICKEVENT.E_HammFRETON;
                                    }
                                    break;
                                // Down-only mirrors this: a lower fret bends, a higher or equal
                                // one forces a new note.
                                case EPitchOutType.PolyExDownOnly:
                                    if (in_bReadFretNo >= in_bNowFretNo)
                                    {
                                        l_eFretPickEvent = FRETPICKEVENT.E_HammFRETONForce;
                                    }
                                    else
                                    {
                                        l_eFretPickEvent = FRETPICKEVENT.E_HammFRETON;
                                    }
                                    break;
                                // PitchBend mode bends in either direction.
                                default:
                                    l_eFretPickEvent = FRETPICKEVENT.E_HammFRETON;
                                    break;
                            }
                            break;
                    }
                    break;

                // Left-hand mute with a pick gives an air pick, with a pick mute a right mute,
                // alone just the left mute.
                case FRETEVENT.E_MUTE:
                case FRETEVENT.E_MuteFRET:
                    switch (in_ePickEvent)
                    {
                        case PICKEVENT.E_PICK:
                            l_eFretPickEvent = FRETPICKEVENT.E_LeftMUTEandPICK;
                            break;
                        case PICKEVENT.E_MUTE:
                        case PICKEVENT.E_MUTEStrenth:
                            l_eFretPickEvent = FRETPICKEVENT.E_RightMUTE;
                            break;
                        default:
                            l_eFretPickEvent = FRETPICKEVENT.E_LeftMUTE;
                            break;
                    }
                    break;
                // No usable fret: a pick replays the current fret, a pick mute is a right mute,
                // otherwise nothing.
                default:
                    switch (in_ePickEvent)
                    {
                        case PICKEVENT.E_PICK:
                            l_eFretPickEvent = FRETPICKEVENT.E_PICK;
                            break;
                        case PICKEVENT.E_MUTE:
                        case PICKEVENT.E_MUTEStrenth:
                            l_eFretPickEvent = FRETPICKEVENT.E_RightMUTE;
                            break;
                        default:
                            l_eFretPickEvent = FRETPICKEVENT.E_NON;
                            break;
                    }
                    break;
            }
            return l_eFretPickEvent;
        }

        /// <summary>
        /// ストローク取得　自動の場合はTick位置でダウン・アップを決める
        /// </summary>
        private STROKEUPDOWN GetStrokeType(STROKEUPDOWN in_Stroke, int in_TickCount)
        {
            // Automatic direction alternates with the subdivisions: within each 24-tick span,
            // multiples of 24 / ticks per beat are down and the positions between are up. With 2
            // per beat ticks 0 and 12 are down, 6 and 18 up; with 4, multiples of 6 are down and
            // 3, 9, 15, 21 up. Needs ticks per beat set at the bar start.
            STROKEUPDOWN l_eRetStrokeType = STROKEUPDOWN.E_NOSTROKE;
            if (STROKEUPDOWN.E_AUTO == in_Stroke)
            {
                int l_i16Tick = in_TickCount % 24;
                int l_iDeff = 24 / m_cPlayState.m_cStrokeStatus.m_iTickCount;
                if (0 == l_i16Tick % l_iDeff)
                {
                    l_eRetStrokeType = STROKEUPDOWN.E_DOWN;
                }
                else
                {
                    l_eRetStrokeType = STROKEUPDOWN.E_UP;
                }
            }
            else
            {
                l_eRetStrokeType = in_Stroke;
            }
            return (l_eRetStrokeType);
        }

        /// <summary>
        /// 演奏位置から何Tick先までキューを作成するかを返す
        /// </summary>
        /// <returns></returns>
        private int GetMarginTickAtPlayPointTick(int in_iPlayPoint)
        {
            // One-bar loops use a one-beat margin while the position is less than a bar past the
            // loop start; otherwise scroll-follow uses the lookahead setting and no scroll one
            // beat.
            int iRetMarginTick;

            int l_iLoopTickCount = m_cPlayState.m_LoopStatus.m_iPastEndTick - m_cPlayState.m_LoopStatus.m_iStartTick;
            int l_iRestLoopTickCount = (in_iPlayPoint - m_cPlayState.m_LoopStatus.m_iStartTick);
            //1小節ループの場合は先読みを短くする
            if (m_cPlayState.m_LoopStatus.m_bLoop && (l_iLoopTickCount == 48) && (l_iRestLoopTickCount < 48))
            {
                iRetMarginTick = 12;
            }
            else if (m_cPlayState.m_boolScroll.m_bIsEnableScroll)
            {
                iRetMarginTick = m_cMidiSetting.m_cLookaheadBeatCount.m_iCountTick;
            }
            else
            {
                iRetMarginTick = 12;
            }
            return (iRetMarginTick);
        }

        /// <summary>
        /// 次の演奏Tickまで進め、進めた演奏Tick数を返す
        /// </summary>
        /// <param name="in_iNowTick"></param>
        /// <returns></returns>
        public int GetNextTick(ref int in_iNowTick)
        {
            // Moves the counter to the next playable tick, or one past the grid end, and returns
            // how many grid ticks of time passed: status 1 ticks count, status 2 ticks do not. In
            // a three-beat bar, from tick 30, ticks 31 to 35 count, 36 to 47 are skipped and 48
            // counts, giving 6.
            int l_iRetDiffTick;
            l_iRetDiffTick = 0;

            while (true)
            {
                in_iNowTick++;
                if (m_FretList.Count <= in_iNowTick)
                {
                    l_iRetDiffTick++;
                    break;
                }
                int pState = m_FretList[in_iNowTick].m_iTickPlayStatus;
                if (0 == pState)
                {
                    l_iRetDiffTick++;
                    break;
                }
                else if (1 == pState)
                {
                    l_iRetDiffTick++;
                }
            }
            return l_iRetDiffTick;
        }

        /// <summary>
        /// テンポからTick差分の演奏時間を求める
        /// </summary>
        /// <param name="in_iTick"></param>
        /// <returns></returns>
        private int GetTickTimeFromTempo(int in_iTick, int in_iDiffTick)
        {
            // Time for a step as the difference of two truncated absolute times, so rounding does
            // not add up: at 10.5 per tick, steps 0 to 1 and 1 to 2 give 10 and 11.
            int _iReTimetByOldTick = (int)((in_iTick * m_cPlayState.m_cTempo.m_fInterval));
            int _iReTimetByNewTick = (int)((in_iDiffTick + in_iTick) * m_cPlayState.m_cTempo.m_fInterval);
            return _iReTimetByNewTick - _iReTimetByOldTick;
        }

        /// <summary>
        /// SMF ticks to time: a grid tick is 40 SMF ticks, so value × interval / 40, truncated
        /// toward zero, negative offsets included.
        /// </summary>
        private int GetStrokeDiffTick480TimeFromTempo(int in_iDiffTick480)
        {
            float _fReTimeByNewTick = in_iDiffTick480 * m_cPlayState.m_cTempo.m_fInterval / 40;
            return ((int)_fReTimeByNewTick);
        }

        /// <summary>
        /// Offset in SMF ticks of the n-th string (from 1) in a strum of count strings, centred on
        /// the tick: n × step − (count + 1) × step / 2. Step 6 with six strings gives −15, −9, −3,
        /// 3, 9, 15; zero strings give 40, one grid tick.
        /// </summary>
        private int GetStrokeDiffTick480(int in_iPickInterval, int in_iStrokeCount, int in_iStrokeOrder)
        {
            int iRetValue;
            if (0 < in_iStrokeCount)
            {
                int l_iPickInterval;

                if ((0 <= in_iPickInterval) & (9 >= in_iPickInterval))
                {
                    // Step from m_StringIntervalList: indexes 0 to 9 give 0, 2, 4, 6, 9, 12, 16,
                    // 20, 26 and 32 SMF ticks between strings.
                    l_iPickInterval = m_StringIntervalList[in_iPickInterval];
                }
                else
                {
                    // Any other index uses the widest step.
                    l_iPickInterval = 32;
                }
                // One-channel mode needs at least 2 ticks between strings, so index 0 gets 2.
                if ((2 > l_iPickInterval) && (EPitchOutType.PHLegato1Channel == m_cMidiSetting.m_cPitchOutType.m_bPitchOutType))
                {
                    l_iPickInterval = 2;
                }
                iRetValue = in_iStrokeOrder * l_iPickInterval - (1 + in_iStrokeCount) * l_iPickInterval / 2;
            }
            else
            {
                iRetValue = 40;
            }
            return iRetValue;
        }

        /// <summary>
        /// Like GetNextTick but passes over playable ticks with no picked string, stopping at the
        /// first with picks or the grid end; returns the grid ticks passed plus that tick's
        /// interval and pick count.
        /// </summary>
        public int GetNextPlayTick(ref int in_iNowTick, ref int in_iNextPickInterval, ref int in_iNextPickCount)
        {
            int l_iRetDiffTick;
            l_iRetDiffTick = 0;
            in_iNextPickInterval = 0x00;
            in_iNextPickCount = 0x00;

            while (true)
            {
                in_iNowTick++;
                if (m_FretList.Count <= in_iNowTick)
                {
                    l_iRetDiffTick++;
                    break;
                }
                int pState = m_FretList[in_iNowTick].m_iTickPlayStatus;
                if (0 == pState)
                {
                    l_iRetDiffTick++;
                    STROKEUPDOWN l_eDefStrokeType = STROKEUPDOWN.E_NOSTROKE;
                    in_iNextPickInterval = this.GetStringInterval(m_FretList[in_iNowTick].m_sStroke, out l_eDefStrokeType);
                    in_iNextPickCount = this.AnalyzeStrokeEvent(m_FretList[in_iNowTick]);
                    if (0 < in_iNextPickCount)
                    {
                        break;
                    }
                }
                else if (1 == pState)
                {
                    l_iRetDiffTick++;
                }
            }
            return l_iRetDiffTick;
        }

        /// <summary>
        /// 基準とのフレット差からピッチベンド値を設定（±12半音）
        /// </summary>
        /// <param name="in_referValue"></param>
        /// <param name="in_SetValue"></param>
        /// <param name="in_refSetBendValue"></param>
        private void getBendValue(byte in_referValue, byte in_SetValue, ref byte[] in_refSetBendValue)
        {
            // 14-bit bend for a fret difference clamped to ±12, scaled so ±12 reach the ends: (12
            // + d) × 8192 / 12, capped at 16383. d = 2 gives 9557, sent as LSB 85 and MSB 74; d =
            // 0 gives centre 8192, sent as 0 and 64. Matches the 12-semitone range
            // SendBendRangeAtChannel sets.
            int setBendRangeValue = (in_SetValue - in_referValue);
            if (12 <= setBendRangeValue)
            {
                setBendRangeValue = 12;
            }
            else if (-12 >= setBendRangeValue)
            {
                setBendRangeValue = (-12);
            }

            int setValueToMax = (12 + setBendRangeValue) * 0x2000 / 12;
            //0x2000（8192）を中央にフレット差分比例で
            if (0x3FFF < setValueToMax)
            {
                setValueToMax = 0x3FFF;
            }

            in_refSetBendValue[0] = (byte)(0x7F & setValueToMax);
            in_refSetBendValue[1] = (byte)(0x7F & (setValueToMax >> 7));
        }
        /// <summary>
        /// 基準とのフレット差からポリフォニックキープレッシャー値を設定（0～127）
        /// </summary>
        private byte getPolyPressBendValue(byte in_referValue, byte in_SetValue)
        {
            // Pressure grows with the absolute fret difference, clamped to 12: |d| × 128 / 12,
            // capped at 127, so 3 frets give 32 and 12 give 127. Direction is not encoded here.
            int setBendRangeValue = Math.Abs(in_SetValue - in_referValue);
            if (12 <= setBendRangeValue)
            {
                setBendRangeValue = 12;
            }
            int setValueToMax = setBendRangeValue * 128 / 12;
            if (127 <= setValueToMax)
            {
                setValueToMax = 127;
            }
            return (byte)setValueToMax;
        }
        #endregion

        #region "画面操作"
        /// <summary>
        /// Opens the port dialog modally, then stores the device number and name it chose.
        /// </summary>
        private void SetMidi_Click(object sender, RoutedEventArgs e)
        {
            MidiDevice l_cMidiDevice = new MidiDevice();
            MidiSetUp l_cMidiSetUp = new MidiSetUp(m_cPlayState.m_cMidiPort.m_iMidiOutDeviceNumber, ref l_cMidiDevice);
            l_cMidiSetUp.m_pcMidiCtrlWrapper = midiWrap;
            l_cMidiSetUp.ShowDialog();
            m_cPlayState.m_cMidiPort.m_iMidiOutDeviceNumber = l_cMidiDevice.m_sDeviceNumber;
            m_cPlayState.m_cMidiPort.m_sMidiPortName = l_cMidiDevice.m_sDeviceName;
            // Microsoft GS Wavetable Synthの場合は、再生開始時に設定を送信する
            if (m_cPlayState.m_cMidiPort.IsMicrosoftGSWavetableSynthPort())
            {
                // For a port that IsMicrosoftGSWavetableSynthPort recognises, send-at-start is
                // switched on and the checkbox updated.
                m_cMidiSetting.m_cSendAtStartPlay.m_bSend = true;
                SetProgramChangeSend();
            }
            // Refreshes the buttons; other settings stay as they were.
            UiSet();
            l_cMidiDevice = null;
        }

        /// <summary>
        /// Saves the sequence and settings to a stroke-list file, reading the GUI first so the file
        /// matches the screen.
        /// </summary>
        private void BtSaveSL_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog l_cDialog = new System.Windows.Forms.SaveFileDialog();
            l_cDialog.Filter = "Stroke List File(.slf)|*.slf|All File(*.*)|*.*";
            if (System.Windows.Forms.DialogResult.OK == l_cDialog.ShowDialog())
            {
                ReadMidiSetting();
                CsvReadWrite l_cCsv = new CsvReadWrite();
                bool l_bResult = l_cCsv.SaveSlfCsv(l_cDialog.FileName, m_cPlayState, ref m_cMidiSetting, m_FretList);
                if (!l_bResult)
                {
                    MessageBox.Show("Write Failed.");
                }
                // The title takes the file name even when the write reports failure.
                m_cPlayState.m_sFileName = System.IO.Path.GetFileNameWithoutExtension(l_cDialog.FileName);
                WindowTitleUpdate();
                TabSeq.IsSelected = true;
            }
        }

        /// <summary>
        /// Loads a stroke-list file into play state, settings and tick list, then pushes the
        /// settings to the GUI, refreshes the grids, returns the cursors to the start, reapplies
        /// the loop and turns scroll-follow off.
        /// </summary>
        private void BtLoadSL_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog l_cDialog = new System.Windows.Forms.OpenFileDialog();
            l_cDialog.Filter = "Stroke List File(.slf)|*.slf|All File(*.*)|*.*";
            if (System.Windows.Forms.DialogResult.OK == l_cDialog.ShowDialog())
            {
                CsvReadWrite l_cCsv = new CsvReadWrite();
                bool l_bResult = l_cCsv.ReadSlfCsv(l_cDialog.FileName, ref m_cPlayState, ref m_cMidiSetting, ref m_FretList);
                if (!l_bResult)
                {
                    MessageBox.Show("Read Failed.");
                }
                m_cPlayState.m_sFileName = System.IO.Path.GetFileNameWithoutExtension(l_cDialog.FileName);
                SetMidiSetting();
                DGBeat.Items.Refresh();
                DGFret.Items.Refresh();
                DataGridMoveCell(DGBar, 0, true);
                DataGridMoveCell(DGBeat, 0, true);
                DataGridMoveCell(DGFret, 0, true);
                // Recomputes loop ticks and bar marks from whatever loop indices the file set.
                setLoop();
                WindowTitleUpdate();
                m_cPlayState.m_boolScroll.m_bIsEnableScroll = false;
                TabSeq.IsSelected = true;
            }
        }

        private void BtSaveSMF_Click(object sender, RoutedEventArgs e)
        {
            // Whole sequence; the loop button passes false for the loop range.
            OpenDialogAndSaveSMF(true);
        }

        private void BtSaveSMFLoop_Click(object sender, RoutedEventArgs e)
        {
            OpenDialogAndSaveSMF(false);
        }

        /// <summary>
        /// Asks for a file first; events are built and written only on OK.
        /// </summary>
        private void OpenDialogAndSaveSMF(bool in_bAllorLoop)
        {
            System.Windows.Forms.SaveFileDialog l_cDialog = new System.Windows.Forms.SaveFileDialog();
            l_cDialog.Filter = "Standard Midi File(.mid)|*.mid|All File(*.*)|*.*";
            if (System.Windows.Forms.DialogResult.OK == l_cDialog.ShowDialog())
            {
                MakeListTick480(in_bAllorLoop);
                bool l_bResult = SaveSmf(l_cDialog.FileName);
                if (!l_bResult)
                {
                    MessageBox.Show("Write Failed.");
                }
            }
        }

        /// <summary>
        /// After confirmation, resets settings, port, file name, grid, loop and tempo; the lists
        /// are cleared and rebuilt in place so the existing bindings stay valid.
        /// </summary>
        private void BtNew_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult l_eResult = MessageBox.Show("Clear Sequence?", "DataGuitarist", MessageBoxButton.OKCancel);
            if (MessageBoxResult.OK == l_eResult)
            {
                InitMideSetting();
                SetMidiSetting();
                // Port 0, not the -2 'unselected' value, so CheckAndOpenMIDIPort will try device
                // 0.
                m_cPlayState.m_cMidiPort.m_iMidiOutDeviceNumber = 0;
                m_cPlayState.m_sFileName = string.Empty;
                WindowTitleUpdate();
                m_cBarCountList.Clear();
                m_FretList.Clear();
                InitializeSettingAndSequence();
                UpdateSequenceDisp();
                DataGridMoveCell(DGBar, 0, true);
                DataGridMoveCell(DGBeat, 0, true);
                DataGridMoveCell(DGFret, 0, true);
                m_cPlayState.m_LoopStatus.m_bLoop = false;
                m_cPlayState.m_LoopStatus.m_iStartIndex = 1;
                m_cPlayState.m_LoopStatus.m_iEndIndex = 1;
                setLoop();
                // Tempo ×10: 1200 is 120.0.
                m_cPlayState.m_cTempo.m_iValue10TimesForValueSetOnly = 1200;
                m_cPlayState.m_boolScroll.m_bIsEnableScroll = false;
                UiSet();
            }
        }

        /// <summary>
        /// Redraws the grids, returns to the start and clears loop and scroll-follow; UiSet keeps
        /// this button hidden.
        /// </summary>
        private void BTSequenceRefresh_Click(object sender, RoutedEventArgs e)
        {
            DGBeat.Items.Refresh();
            DGFret.Items.Refresh();
            DataGridMoveCell(DGBar, 0, true);
            DataGridMoveCell(DGBeat, 0, true);
            DataGridMoveCell(DGFret, 0, true);
            m_cPlayState.m_LoopStatus.m_bLoop = false;
            m_cPlayState.m_LoopStatus.m_iStartIndex = 1;
            m_cPlayState.m_LoopStatus.m_iEndIndex = 1;
            setLoop();
            TabSeq.IsSelected = true;
            m_cPlayState.m_boolScroll.m_bIsEnableScroll = false;
            UiSet();
        }

        /// <summary>
        /// スペースキーで再生・停止、Lキーでループ切り替え
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled so the grid does not also act on Space; Space is ignored while
            // waiting for a stop.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                switch (m_cPlayState.m_cPlayStatus.GetPlayStatus())
                {
                    case PLAYSTATUS.E_STOPWAIT:
                        break;
                    case PLAYSTATUS.E_STOP:
                        PlayStart();
                        break;
                    case PLAYSTATUS.E_PLAY:
                    default:
                        PlayStop();
                        break;
                }
            }
            else if (e.Key == Key.L)
            {
                e.Handled = true;
                LoopSet();
            }
        }

        /// <summary>
        /// フレット表示でのカーソル移動・削除・貼り付け
        /// </summary>
        private void DGTest1_PreviewDown(object sender, KeyEventArgs e)
        {
            // Remaps keys in the fret grid: Enter and Down move right along the row and Up moves
            // left, skipping divider columns, while Right and Left move to the next or previous
            // visible row. Delete clears rows; Ctrl+V pastes.
            int l_iRow = DGFret.Items.IndexOf(DGFret.CurrentItem);
            if (0 > l_iRow)
            {
                return;
            }
            int l_iColumn = DGFret.CurrentCell.Column.DisplayIndex;
            // A cursor beyond the last fret column is pulled back to column 13.
            if (14 < l_iColumn)
            {
                DataGridSelectCell(DGFret, l_iRow, 13, false);
            }
            else if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Left || e.Key == Key.Return)
            {
                int l_iMove;
                bool l_bFound = false;
                e.Handled = true;
                switch (e.Key)
                {
                    // Columns: 0 stroke, 2 to 7 picks, 9 to 14 frets; 1 and 8 are skipped.
                    case Key.Return:
                    case Key.Down:
                        // 列を右に移動（区切り列は飛ばす）
                        if (14 == l_iColumn)
                        {
                            l_iMove = 0;
                        }
                        else if (0 == l_iColumn)
                        {
                            l_iMove = 2;
                        }
                        else if (7 == l_iColumn)
                        {
                            l_iMove = 2;
                        }
                        else
                        {
                            l_iMove = 1;
                        }
                        if (0 < l_iMove)
                        {
                            DataGridSelectCell(DGFret, l_iRow, l_iColumn + l_iMove, false);
                        }
                        break;
                    case Key.Up:
                        // 列を左に移動（区切り列は飛ばす）
                        if (2 >= l_iColumn)
                        {
                            l_iMove = 0;
                        }
                        else if (9 == l_iColumn)
                        {
                            l_iMove = 2;
                        }
                        else
                        {
                            l_iMove = 1;
                        }
                        if (0 < l_iMove)
                        {
                            DataGridSelectCell(DGFret, l_iRow, l_iColumn - l_iMove, false);
                        }
                        break;
                    case Key.Right:
                        // 次の表示行へ移動
                        while (true)
                        {
                            // Skips rows whose FretItem is not visible and stays put at the end of
                            // the list.
                            l_iRow++;
                            if (m_FretList.Count > l_iRow)
                            {
                                if (!m_FretList[l_iRow].IsVisible)
                                {
                                    continue;
                                }
                                l_bFound = true;
                            }
                            break;
                        }
                        if (l_bFound)
                        {
                            DataGridSelectCell(DGFret, l_iRow, l_iColumn, false);
                        }
                        break;
                    case Key.Left:
                        // 前の表示行へ移動
                        while (true)
                        {
                            l_iRow--;
                            if (0 <= l_iRow)
                            {
                                if (!m_FretList[l_iRow].IsVisible)
                                {
                                    continue;
                                }
                                l_bFound = true;
                            }
                            break;
                        }
                        if (l_bFound)
                        {
                            DataGridSelectCell(DGFret, l_iRow, l_iColumn, false);
                        }
                        break;
                }
            }
            else if (e.Key == Key.Delete)
            {
                e.Handled = true;
                DeleteSelectedRow();
            }
            else if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Pastes into playable ticks from the current row.
                datagrid_Paste();
            }
        }

        /// <summary>
        /// 小節のダブルクリックで、その小節へ移動（再生中は演奏位置を変更）
        /// </summary>
        private void DGBar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Bar row r starts at tick r × 48. During playback the jump is reserved and applied by
            // UiCursorSet at the next bar boundary it generates; the fret grid cursor moves either
            // way.
            DataGrid l_cDataGrid = sender as DataGrid;
            int l_iRow = l_cDataGrid.Items.IndexOf(l_cDataGrid.CurrentItem);
            // No current row gives -1 and a negative tick, which DataGridMoveCell ignores.
            int l_iTick = l_iRow * 48;
            if (PLAYSTATUS.E_PLAY == m_cPlayState.m_cPlayStatus.GetPlayStatus() && 0 <= l_iTick)
            {
                m_cPlayState.m_cOperationReserve.m_eCommand = OPERATIONCOMMAND.eTickChange;
                m_cPlayState.m_cOperationReserve.m_iTick = l_iTick;
            }
            DataGridMoveCell(DGFret, l_iTick, true);
        }

        /// <summary>
        /// 小節の右クリックで、拍子とTick数の設定画面を出す
        /// </summary>
        private void DGBar_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the bar dialog only when stopped and the clicked bar's first tick starts a
            // beat 1; applies the new beat and tick counts to the selected bars, or to all bars,
            // then drops a loop that became too short.
            DataGrid l_cDataGrid = sender as DataGrid;
            int l_iRow = l_cDataGrid.Items.IndexOf(l_cDataGrid.CurrentItem);
            if (0 > l_iRow || DGBar.Items.Count < l_iRow)
            {
                return;
            }
            int l_iStartBar = 0;
            int l_iEndBar = 0;
            GetDGBarSelection(ref l_iStartBar, ref l_iEndBar);
            CBarSettingValue l_cBarSetting = new CBarSettingValue();
            if (PLAYSTATUS.E_STOP == m_cPlayState.m_cPlayStatus.GetPlayStatus())
            {
                int l_iTick = l_iRow * 48;
                if (m_FretList.Count > l_iTick && 1 == m_FretList[l_iTick].m_iBeat)
                {
                    l_cBarSetting.m_iSetBarCount = m_FretList[l_iTick].m_iBar;
                    l_cBarSetting.m_iBeatCount = m_FretList[l_iTick].m_iBeatCount;
                    l_cBarSetting.m_iTickCount = m_FretList[l_iTick].m_iTickCount;
                    l_cBarSetting.m_fTempo = m_FretList[l_iTick].m_iTempo10Times;
                    l_cBarSetting.m_iStartBar = l_iStartBar;
                    l_cBarSetting.m_iEndBar = l_iEndBar;
                    l_cBarSetting.m_bAllBar = false;
                    // The all-bars option is offered only from bar 1.
                    if (1 == l_cBarSetting.m_iSetBarCount)
                    {
                        l_cBarSetting.m_bAllBarEnable = true;
                    }
                    else
                    {
                        l_cBarSetting.m_bAllBarEnable = false;
                    }
                    BarSetUp l_cBarSetUp = new BarSetUp(ref l_cBarSetting);
                    l_cBarSetUp.ShowDialog();
                    if (l_cBarSetting.m_bSetting)
                    {
                        if (l_cBarSetting.m_bAllBar)
                        {
                            SetAllBeatTickCount(l_cBarSetting.m_iBeatCount, l_cBarSetting.m_iTickCount);
                        }
                        else
                        {
                            // Selected bar numbers are 1-based; SetBarBeatTickCount takes 0-based
                            // indices.
                            SetBarBeatTickCount(l_iStartBar - 1, l_iEndBar - 1, l_cBarSetting.m_iBeatCount, l_cBarSetting.m_iTickCount);
                        }
                        DGBeat.Items.Refresh();
                        DGFret.Items.Refresh();
                        // ループ範囲が短くなりすぎたらループを解除する
                        if (m_cPlayState.m_LoopStatus.m_bLoop &&
                            !CheckLoopLength(m_cPlayState.m_LoopStatus.m_iStartIndex, m_cPlayState.m_LoopStatus.m_iEndIndex))
                        {
                            m_cPlayState.m_LoopStatus.m_bLoop = false;
                            setLoop();
                        }
                    }
                }
            }
        }

        private void ContextMenu_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Copy yields tab-separated rows that datagrid_Paste reads back.
            ApplicationCommands.Copy.Execute(null, DGFret);
        }

        private void ContextMenu_Paste_Click(object sender, RoutedEventArgs e)
        {
            datagrid_Paste();
        }

        /// <summary>
        /// Reads the newly checked pitch type at once and moves note range and channels to suit it.
        /// </summary>
        private void RBHammPull_Checked(object sender, RoutedEventArgs e)
        {
            ReadPitchOutType();
            SetMidiChannelAnd0FretNote();
            SetSettingSendEnable(true);
        }

        /// <summary>
        /// 指定小節の拍数とTick数を設定する
        /// </summary>
        private void SetBarBeatTickCount(int in_StartrowIndex, int in_EndrowIndex, int in_iBeatCount, int in_iTickCount)
        {
            // Applies a beat count and ticks per beat to bars in the index range: beats past the
            // count become status 2, every (12 / ticks per beat)-th tick becomes playable, the
            // rest status 1. Three beats at 3 per beat make ticks 0, 4, ... 32 playable and 36 to
            // 47 skipped.
            int l_iStartTick = in_StartrowIndex * 48;
            int l_iPastEndTick = (in_EndrowIndex + 1) * 48;
            for (int l_iTick = l_iStartTick; l_iTick < l_iPastEndTick; l_iTick++)
            {
                if (0 == l_iTick % 48)
                {
                    m_FretList[l_iTick].m_iBeatCount = in_iBeatCount;
                    m_FretList[l_iTick].m_iTickCount = in_iTickCount;
                }
                // Beat 1 to 4 within the fixed 48-tick bar.
                int l_iBeat = 1 + l_iTick / 12 % 4;
                if (in_iBeatCount < l_iBeat)
                {
                    m_FretList[l_iTick].m_iTickPlayStatus = 2;
                }
                else if (0 == l_iTick % (12 / in_iTickCount))
                {
                    m_FretList[l_iTick].m_iTickPlayStatus = 0;
                }
                else
                {
                    m_FretList[l_iTick].m_iTickPlayStatus = 1;
                }
            }
            DGBeat.Items.Refresh();
            DGFret.Items.Refresh();
        }

        /// <summary>
        /// Selects a row, optionally scrolling to it; rows out of range, or whose FretItem at that
        /// index is hidden, are ignored.
        /// </summary>
        public void DataGridMoveCell(DataGrid dgTgt, int row, bool in_bViewScroll)
        {
            if (row < 0 || dgTgt.Items.Count <= row)
            {
                return;
            }
            if (!m_FretList[row].IsVisible)
            {
                return;
            }
            if (in_bViewScroll)
            {
                Decorator l_cBorder = VisualTreeHelper.GetChild(dgTgt, 0) as Decorator;
                if (l_cBorder != null)
                {
                    ScrollViewer l_cScroll = l_cBorder.Child as ScrollViewer;
                    if (l_cScroll != null)
                    {
                        // The row index is passed as the vertical offset.
                        l_cScroll.ScrollToVerticalOffset(row);
                    }
                }
            }
            dgTgt.SelectedIndex = row;
        }

        /// <summary>
        /// Focuses the grid and sets the current cell; an invalid row or column is ignored.
        /// </summary>
        public void DataGridSelectCell(DataGrid dgTgt, int row, int column, bool isBeginEdit = false)
        {
            if (row < 0 || dgTgt.Items.Count <= row || column < 0 || dgTgt.Columns.Count <= column)
            {
                return;
            }
            DataGridCellInfo l_cCellInfo = new DataGridCellInfo(dgTgt.Items[row], dgTgt.Columns[column]);
            dgTgt.Focus();
            dgTgt.SelectedIndex = row;
            dgTgt.CurrentCell = l_cCellInfo;
            if (isBeginEdit)
            {
                dgTgt.BeginEdit();
            }
        }

        /// <summary>
        /// Marks only the given bar index as playing; an index outside 0 to 98 clears every mark.
        /// </summary>
        private void DGBarSetPlayBar(int in_iPlayBar)
        {
            for (int l_iBar = 0; l_iBar < 99; l_iBar++)
            {
                if (in_iPlayBar == l_iBar)
                {
                    m_cBarCountList[l_iBar].m_bPlay = true;
                }
                else
                {
                    m_cBarCountList[l_iBar].m_bPlay = false;
                }
            }
        }

        /// <summary>
        /// 指定行が表示範囲内にあるか
        /// </summary>
        private bool IsInViewPort(DataGrid in_dataGrid, int in_PlayRow)
        {
            // A row not yet created by virtualisation has no container and counts as off screen.
            DataGridRow l_cRow = in_dataGrid.ItemContainerGenerator.ContainerFromIndex(in_PlayRow) as DataGridRow;
            if (l_cRow == null || !l_cRow.IsVisible)
            {
                return false;
            }
            Rect l_cRowRect = l_cRow.TransformToAncestor(in_dataGrid).TransformBounds(new Rect(0d, 0d, l_cRow.ActualWidth, l_cRow.ActualHeight));
            Rect l_cGridRect = new Rect(0d, 0d, in_dataGrid.ActualWidth, in_dataGrid.ActualHeight);
            // Partly visible rows count: the top-left or the bottom-right corner inside the grid
            // is enough.
            return l_cGridRect.Contains(l_cRowRect.TopLeft) || l_cGridRect.Contains(l_cRowRect.BottomRight);
        }

        /// <summary>
        /// 選択されている小節範囲を取得し、小節数を返す
        /// </summary>
        private int GetDGBarSelection(ref int out_StartBar, ref int out_EndBar)
        {
            // Returns the lowest and highest selected bar numbers and the count between them, ends
            // included; with nothing selected both become 1. Bars 5, 3 and 4 give 3 to 5 and
            // return 3.
            System.Collections.IList l_cSelectedItems = DGBar.SelectedItems;
            out_StartBar = 65535;
            out_EndBar = 0;
            foreach (BarCountItem l_cItem in l_cSelectedItems)
            {
                int l_iBar = l_cItem.m_iBar;
                if (out_StartBar >= l_iBar)
                {
                    out_StartBar = l_iBar;
                }
                if (out_EndBar <= l_iBar)
                {
                    out_EndBar = l_iBar;
                }
            }
            if (4752 < out_EndBar)
            {
                out_EndBar = 4752;
            }
            if (1 > out_StartBar)
            {
                out_StartBar = 1;
            }
            if (out_StartBar > out_EndBar)
            {
                out_StartBar = out_EndBar = 1;
            }
            return 1 + out_EndBar - out_StartBar;
        }

        /// <summary>
        /// 選択行のストローク・ピック・フレットを消去する
        /// </summary>
        public void DeleteSelectedRow()
        {
            // Clears stroke, pick and fret text on every row between the selected and the current
            // row, in either order.
            int l_iSelectedRow = DGFret.Items.IndexOf(DGFret.SelectedItem);
            int l_iCurrentRow = DGFret.Items.IndexOf(DGFret.CurrentItem);
            int l_iStartRow;
            int l_iEndRow;
            if (l_iSelectedRow <= l_iCurrentRow)
            {
                l_iStartRow = l_iSelectedRow;
                l_iEndRow = l_iCurrentRow;
            }
            else
            {
                l_iStartRow = l_iCurrentRow;
                l_iEndRow = l_iSelectedRow;
            }
            for (int l_iRow = l_iStartRow; l_iRow <= l_iEndRow; l_iRow++)
            {
                m_FretList[l_iRow].m_sStroke = "";
                m_FretList[l_iRow].m_sSt0Pick = "";
                m_FretList[l_iRow].m_sSt1Pick = "";
                m_FretList[l_iRow].m_sSt2Pick = "";
                m_FretList[l_iRow].m_sSt3Pick = "";
                m_FretList[l_iRow].m_sSt4Pick = "";
                m_FretList[l_iRow].m_sSt5Pick = "";
                m_FretList[l_iRow].m_sSt0Fret = "";
                m_FretList[l_iRow].m_sSt1Fret = "";
                m_FretList[l_iRow].m_sSt2Fret = "";
                m_FretList[l_iRow].m_sSt3Fret = "";
                m_FretList[l_iRow].m_sSt4Fret = "";
                m_FretList[l_iRow].m_sSt5Fret = "";
            }
        }

        /// <summary>
        /// クリップボードのタブ区切りテキストを、現在行から演奏Tickに貼り付ける
        /// </summary>
        private void datagrid_Paste()
        {
            // Pastes tab-separated rows from the clipboard, in the layout copied from this grid,
            // starting at the current row.
            int l_iRow = DGFret.Items.IndexOf(DGFret.CurrentItem);
            int l_iCount = m_FretList.Count;
            if (0 <= l_iRow && l_iCount > l_iRow)
            {
                StringReader l_cReader = new StringReader(Clipboard.GetText());
                int l_iOffset = 0;
                while (l_cReader.Peek() > -1)
                {
                    string[] l_sColumns = l_cReader.ReadLine().Split(new char[] { '\t' });
                    // Stops at the first line with fewer than 17 fields.
                    if (17 > l_sColumns.Count())
                    {
                        break;
                    }
                    // Only lines whose field 16 is "0" (a playable tick) are pasted; other lines
                    // are skipped and use no target row.
                    if (0 == string.Compare("0", l_sColumns[16]))
                    {
                        // 次の演奏Tickを探す
                        while (l_iCount > l_iRow + l_iOffset && 0 != m_FretList[l_iRow + l_iOffset].m_iTickPlayStatus)
                        {
                            l_iOffset++;
                        }
                        // Stops when no playable tick remains.
                        if (l_iCount <= l_iRow + l_iOffset)
                        {
                            break;
                        }
                        int l_iIndex = l_iRow + l_iOffset;
                        // Fields map as in the grid: 0 stroke, 2 to 7 picks, 9 to 14 frets.
                        m_FretList[l_iIndex].m_sStroke = l_sColumns[0];
                        m_FretList[l_iIndex].m_sSt0Pick = l_sColumns[2];
                        m_FretList[l_iIndex].m_sSt1Pick = l_sColumns[3];
                        m_FretList[l_iIndex].m_sSt2Pick = l_sColumns[4];
                        m_FretList[l_iIndex].m_sSt3Pick = l_sColumns[5];
                        m_FretList[l_iIndex].m_sSt4Pick = l_sColumns[6];
                        m_FretList[l_iIndex].m_sSt5Pick = l_sColumns[7];
                        m_FretList[l_iIndex].m_sSt0Fret = l_sColumns[9];
                        m_FretList[l_iIndex].m_sSt1Fret = l_sColumns[10];
                        m_FretList[l_iIndex].m_sSt2Fret = l_sColumns[11];
                        m_FretList[l_iIndex].m_sSt3Fret = l_sColumns[12];
                        m_FretList[l_iIndex].m_sSt4Fret = l_sColumns[13];
                        m_FretList[l_iIndex].m_sSt5Fret = l_sColumns[14];
                        l_iOffset++;
                    }
                }
            }
        }
        #endregion

        #region "シーケンス初期化"
        /// <summary>
        /// 入力のある最後の演奏Tickから、シーケンスの終端Tickを求める
        /// </summary>
        private int GetSequenceEndTick()
        {
            // Finds the last playable tick with any pick or fret text and ends two bars after the
            // bar holding it: input last at tick 100 gives ((100 + 48) / 48 + 2) × 48 = 240.
            // Capped at the grid size 4752.
            bool l_bFound = false;
            int l_iTick = m_FretList.Count - 1;
            int l_iEndTick;
            // Tick 0 is not checked; with no input the loop ends at 0 and gives 144.
            for (; l_iTick > 0; l_iTick--)
            {
                if (0 == m_FretList[l_iTick].m_iTickPlayStatus)
                {
                    for (byte l_bStringNo = 0; l_bStringNo < 6; l_bStringNo++)
                    {
                        string l_sPick = m_FretList[l_iTick].m_sFretPick[l_bStringNo].m_sPick.Trim().ToUpper();
                        string l_sFret = m_FretList[l_iTick].m_sFretPick[l_bStringNo].m_sFret.Trim().ToUpper();
                        if (0 < l_sFret.Length || 0 < l_sPick.Length)
                        {
                            l_bFound = true;
                            break;
                        }
                    }
                }
                if (l_bFound)
                {
                    break;
                }
            }
            l_iEndTick = ((l_iTick + 48) / 48 + 2) * 48;
            if (4752 <= l_iEndTick)
            {
                l_iEndTick = 4752;
            }
            return l_iEndTick;
        }

        /// <summary>
        /// 99小節分の小節とTickを作成する
        /// </summary>
        private void setInitBarTick()
        {
            // Creates the fixed-size grid, 99 bar rows and 4752 tick rows, then formats every bar
            // as 4 beats with 2 playable ticks per beat.
            for (int l_iBar = 0; l_iBar < 99; l_iBar++)
            {
                BarCountItem l_cBarItem = new BarCountItem();
                l_cBarItem.m_iBar = l_iBar + 1;
                m_cBarCountList.Add(l_cBarItem);
            }
            for (int l_iTick = 0; l_iTick < 4752; l_iTick++)
            {
                FretItem l_cFretItem = new FretItem();
                m_FretList.Add(l_cFretItem);
            }
            SetAllBeatTickCount(4, 2);
            DGBar.Items.Refresh();
            DGBeat.Items.Refresh();
            DGFret.Items.Refresh();
        }

        /// <summary>
        /// 全小節の拍数とTick数を設定する
        /// </summary>
        private void SetAllBeatTickCount(int in_iBeatCount, int in_iTickCount)
        {
            // Writes position fields for every tick (tick in beat, beat at beat starts, bar and
            // counts at bar starts) and the play status by the same rule as SetBarBeatTickCount;
            // bars stay 48 ticks, only statuses change.
            m_FretList[0].m_iTempo10Times = 0;

            int l_iCount = m_FretList.Count;
            for (int l_iTick = 0; l_iTick < l_iCount; l_iTick++)
            {
                int l_iBar = 1 + l_iTick / 48;
                // Tick 100 is bar 1 + 100 / 48 = 3, beat 1 + (8 % 4) = 1, tick 4 in the beat.
                int l_iBeat = 1 + l_iTick / 12 % 4;
                int l_iTickInBeat = l_iTick % 12;
                m_FretList[l_iTick].m_iTick = l_iTickInBeat;
                if (0 == l_iTickInBeat)
                {
                    m_FretList[l_iTick].m_iBeat = l_iBeat;
                    if (1 == l_iBeat)
                    {
                        m_FretList[l_iTick].m_iBar = l_iBar;
                        m_FretList[l_iTick].m_iBeatCount = in_iBeatCount;
                        m_FretList[l_iTick].m_iTickCount = in_iTickCount;
                    }
                    else
                    {
                        m_FretList[l_iTick].m_iBar = 0;
                    }
                }
                else
                {
                    m_FretList[l_iTick].m_iBar = 0;
                    m_FretList[l_iTick].m_iBeat = 0;
                }
                if (in_iBeatCount < l_iBeat)
                {
                    m_FretList[l_iTick].m_iTickPlayStatus = 2;
                }
                else if (0 == l_iTick % (12 / in_iTickCount))
                {
                    m_FretList[l_iTick].m_iTickPlayStatus = 0;
                }
                else
                {
                    m_FretList[l_iTick].m_iTickPlayStatus = 1;
                }
            }
        }

        /// <summary>
        /// Must run before any readFret; Dictionary.Add throws if two rows share a key.
        /// </summary>
        private void setFretOperationDic()
        {
            for (int l_iIndex = 0; l_iIndex < m_FretOperationTable.Count(); l_iIndex++)
            {
                FRETNEEDOPERATION l_cOperation = m_FretOperationTable[l_iIndex];
                Tuple<FRETPICKEVENT, STSTATUS> l_cKey = new Tuple<FRETPICKEVENT, STSTATUS>(l_cOperation.l_iFPEvt, l_cOperation.l_eNowSts);
                m_DicFretOperation.Add(l_cKey, l_cOperation);
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a pair with no table row.
        /// </summary>
        private FRETNEEDOPERATION getFretOperation(FRETPICKEVENT a_cFretPickEvent, STSTATUS a_eNowSts)
        {
            Tuple<FRETPICKEVENT, STSTATUS> l_cKey = new Tuple<FRETPICKEVENT, STSTATUS>(a_cFretPickEvent, a_eNowSts);
            FRETNEEDOPERATION l_cOperation = m_DicFretOperation[l_cKey];
            return l_cOperation;
        }
        #endregion

        #region "MIDI設定の読み込み・反映"
        /// <summary>
        /// Each box is read only when something is selected; otherwise the previous channel stays.
        /// </summary>
        private void ReadMidiChannelSetting()
        {
            if (ComBSt0MidiCh.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringMidiChannel.m_bChannel[0] = (byte)((KeyValuePair<int, string>)ComBSt0MidiCh.SelectedItem).Key;
            }
            if (ComBSt1MidiCh.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringMidiChannel.m_bChannel[1] = (byte)((KeyValuePair<int, string>)ComBSt1MidiCh.SelectedItem).Key;
            }
            if (ComBSt2MidiCh.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringMidiChannel.m_bChannel[2] = (byte)((KeyValuePair<int, string>)ComBSt2MidiCh.SelectedItem).Key;
            }
            if (ComBSt3MidiCh.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringMidiChannel.m_bChannel[3] = (byte)((KeyValuePair<int, string>)ComBSt3MidiCh.SelectedItem).Key;
            }
            if (ComBSt4MidiCh.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringMidiChannel.m_bChannel[4] = (byte)((KeyValuePair<int, string>)ComBSt4MidiCh.SelectedItem).Key;
            }
            if (ComBSt5MidiCh.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringMidiChannel.m_bChannel[5] = (byte)((KeyValuePair<int, string>)ComBSt5MidiCh.SelectedItem).Key;
            }
        }

        /// <summary>
        /// Same pattern for open notes; the selected key is the MIDI note number.
        /// </summary>
        private void ReadOpenNoteSetting()
        {
            if (ComBSt0NoteNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[0] = (byte)((KeyValuePair<int, string>)ComBSt0NoteNo.SelectedItem).Key;
            }
            if (ComBSt1NoteNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[1] = (byte)((KeyValuePair<int, string>)ComBSt1NoteNo.SelectedItem).Key;
            }
            if (ComBSt2NoteNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[2] = (byte)((KeyValuePair<int, string>)ComBSt2NoteNo.SelectedItem).Key;
            }
            if (ComBSt3NoteNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[3] = (byte)((KeyValuePair<int, string>)ComBSt3NoteNo.SelectedItem).Key;
            }
            if (ComBSt4NoteNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[4] = (byte)((KeyValuePair<int, string>)ComBSt4NoteNo.SelectedItem).Key;
            }
            if (ComBSt5NoteNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[5] = (byte)((KeyValuePair<int, string>)ComBSt5NoteNo.SelectedItem).Key;
            }
        }

        /// <summary>
        /// Index i holds the velocity for pick strength i + 1.
        /// </summary>
        private void ReadVelocitySetting()
        {
            if (ComBVelocity0.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[0] = Convert.ToInt16(ComBVelocity0.SelectedValue);
            }
            if (ComBVelocity1.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[1] = Convert.ToInt16(ComBVelocity1.SelectedValue);
            }
            if (ComBVelocity2.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[2] = Convert.ToInt16(ComBVelocity2.SelectedValue);
            }
            if (ComBVelocity3.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[3] = Convert.ToInt16(ComBVelocity3.SelectedValue);
            }
            if (ComBVelocity4.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[4] = Convert.ToInt16(ComBVelocity4.SelectedValue);
            }
            if (ComBVelocity5.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[5] = Convert.ToInt16(ComBVelocity5.SelectedValue);
            }
            if (ComBVelocity6.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[6] = Convert.ToInt16(ComBVelocity6.SelectedValue);
            }
            if (ComBVelocity7.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[7] = Convert.ToInt16(ComBVelocity7.SelectedValue);
            }
            if (ComBVelocity8.SelectedItem != null)
            {
                m_cMidiSetting.m_cNumberVelocity.m_iVelocity[8] = Convert.ToInt16(ComBVelocity8.SelectedValue);
            }
        }

        /// <summary>
        /// Radio choice One to Five maps to PitchBend, PolyExUpOnly, PolyExDownOnly,
        /// PHLegato1Channel and PHLegato6Channel; anything else falls back to PitchBend.
        /// </summary>
        private void ReadPitchOutType()
        {
            switch (m_cRdPitchChangeSend.NumValue)
            {
                case NumberEnum5.Two:
                    m_cMidiSetting.m_cPitchOutType.m_bPitchOutType = EPitchOutType.PolyExUpOnly;
                    break;
                case NumberEnum5.Three:
                    m_cMidiSetting.m_cPitchOutType.m_bPitchOutType = EPitchOutType.PolyExDownOnly;
                    break;
                case NumberEnum5.Four:
                    m_cMidiSetting.m_cPitchOutType.m_bPitchOutType = EPitchOutType.PHLegato1Channel;
                    break;
                case NumberEnum5.Five:
                    m_cMidiSetting.m_cPitchOutType.m_bPitchOutType = EPitchOutType.PHLegato6Channel;
                    break;
                case NumberEnum5.One:
                default:
                    m_cMidiSetting.m_cPitchOutType.m_bPitchOutType = EPitchOutType.PitchBend;
                    break;
            }
        }

        /// <summary>
        /// Bank MSB and LSB values and the program number key, each read only when selected.
        /// </summary>
        private void ReadProgramChange()
        {
            if (ComBBankSelMsb.SelectedItem != null)
            {
                m_cMidiSetting.m_cProgramChange.m_iControlChangeMSB = Convert.ToInt16(ComBBankSelMsb.SelectedValue);
            }
            if (ComBBankSelLsb.SelectedItem != null)
            {
                m_cMidiSetting.m_cProgramChange.m_iControlChangeLSB = Convert.ToInt16(ComBBankSelLsb.SelectedValue);
            }
            if (ComBProgChangeNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cProgramChange.m_iProgramChangeNo = (byte)((KeyValuePair<int, int>)ComBProgChangeNo.SelectedItem).Key;
            }
        }

        /// <summary>
        /// Lookahead choice, read only when selected.
        /// </summary>
        private void ReadLookahead()
        {
            if (ComBLockahead.SelectedItem != null)
            {
                m_cMidiSetting.m_cLookaheadBeatCount.m_iCount = Convert.ToInt16(ComBLockahead.SelectedValue);
            }
        }

        /// <summary>
        /// Default interval index and spread, each read only when selected.
        /// </summary>
        private void ReadTickSetting()
        {
            if (ComBTickDefaultNo.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringIntervalSetting.m_iDefaultNo = Convert.ToInt16(ComBTickDefaultNo.SelectedValue);
            }
            if (ComBTickSpread.SelectedItem != null)
            {
                m_cMidiSetting.m_cStringIntervalSetting.m_iSpread = Convert.ToInt16(ComBTickSpread.SelectedValue);
            }
        }

        /// <summary>
        /// Air-pick note length in SMF ticks.
        /// </summary>
        private void ReadUnpickedSetting()
        {
            if (ComBUnpickedTick.SelectedItem != null)
            {
                m_cMidiSetting.m_cUnpickedTick.m_iTickCount = Convert.ToInt16(ComBUnpickedTick.SelectedValue);
            }
        }

        /// <summary>
        /// The Set methods push stored settings back into the controls through SelectedValue.
        /// </summary>
        private void SetMidiChannelSetting()
        {
            ComBSt0MidiCh.SelectedValue = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[0];
            ComBSt1MidiCh.SelectedValue = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[1];
            ComBSt2MidiCh.SelectedValue = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[2];
            ComBSt3MidiCh.SelectedValue = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[3];
            ComBSt4MidiCh.SelectedValue = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[4];
            ComBSt5MidiCh.SelectedValue = m_cMidiSetting.m_cStringMidiChannel.m_bChannel[5];
        }

        private void SetOpenNoteSetting()
        {
            ComBSt0NoteNo.SelectedValue = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[0];
            ComBSt1NoteNo.SelectedValue = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[1];
            ComBSt2NoteNo.SelectedValue = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[2];
            ComBSt3NoteNo.SelectedValue = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[3];
            ComBSt4NoteNo.SelectedValue = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[4];
            ComBSt5NoteNo.SelectedValue = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[5];
        }

        private void SetVelocitySetting()
        {
            ComBVelocity0.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[0];
            ComBVelocity1.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[1];
            ComBVelocity2.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[2];
            ComBVelocity3.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[3];
            ComBVelocity4.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[4];
            ComBVelocity5.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[5];
            ComBVelocity6.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[6];
            ComBVelocity7.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[7];
            ComBVelocity8.SelectedValue = m_cMidiSetting.m_cNumberVelocity.m_iVelocity[8];
        }

        /// <summary>
        /// Inverse of ReadPitchOutType.
        /// </summary>
        private void SetPitchOutType()
        {
            switch (m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
            {
                case EPitchOutType.PolyExUpOnly:
                    m_cRdPitchChangeSend.NumValue = NumberEnum5.Two;
                    break;
                case EPitchOutType.PolyExDownOnly:
                    m_cRdPitchChangeSend.NumValue = NumberEnum5.Three;
                    break;
                case EPitchOutType.PHLegato1Channel:
                    m_cRdPitchChangeSend.NumValue = NumberEnum5.Four;
                    break;
                case EPitchOutType.PHLegato6Channel:
                    m_cRdPitchChangeSend.NumValue = NumberEnum5.Five;
                    break;
                case EPitchOutType.PitchBend:
                default:
                    m_cRdPitchChangeSend.NumValue = NumberEnum5.One;
                    break;
            }
        }

        private void SetProgramChange()
        {
            ComBBankSelMsb.SelectedValue = m_cMidiSetting.m_cProgramChange.m_iControlChangeMSB;
            ComBBankSelLsb.SelectedValue = m_cMidiSetting.m_cProgramChange.m_iControlChangeLSB;
            ComBProgChangeNo.SelectedValue = m_cMidiSetting.m_cProgramChange.m_iProgramChangeNo;
        }

        private void SetProgramChangeSend()
        {
            CheckBoxSendProgramBendRangeAtStart.IsChecked = m_cMidiSetting.m_cSendAtStartPlay.m_bSend;
        }

        private void SetLookahead()
        {
            ComBLockahead.SelectedValue = m_cMidiSetting.m_cLookaheadBeatCount.m_iCount;
        }

        private void SetTickSetting()
        {
            ComBTickDefaultNo.SelectedValue = m_cMidiSetting.m_cStringIntervalSetting.m_iDefaultNo;
            ComBTickSpread.SelectedValue = m_cMidiSetting.m_cStringIntervalSetting.m_iSpread;
        }

        private void SetUnpickedSetting()
        {
            ComBUnpickedTick.SelectedValue = m_cMidiSetting.m_cUnpickedTick.m_iTickCount;
        }

        /// <summary>
        /// ピッチの出力方法に合わせて、開放弦ノート番号とMIDIチャンネルを切り替える
        /// </summary>
        public void SetMidiChannelAnd0FretNote()
        {
            // Moves open notes between the standard range and one 24 semitones higher for the
            // PHLegato modes, then sets channels: all 0 for one-channel, the string index for
            // six-channel, unchanged otherwise. Notes already in the target range are left as they
            // are.
            switch (m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
            {
                case EPitchOutType.PHLegato1Channel:
                case EPitchOutType.PHLegato6Channel:
                    // Prominy用の音域へ移す
                    for (byte l_bStringNo = 0; l_bStringNo < 6; l_bStringNo++)
                    {
                        byte l_bNowNote = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStringNo];
                        byte l_bNewNote;
                        // PHLegato: below standard → PHLegato default; standard to +11 → +24; +12
                        // to +23 → PHLegato default; +24 and above unchanged. 67 on string 0
                        // (standard 64) becomes 91.
                        if (m_0FretDefaultNoteNoList[l_bStringNo] > l_bNowNote)
                        {
                            l_bNewNote = m_0FretDefaultNoteNoProminyList[l_bStringNo];
                        }
                        else if (m_0FretDefaultNoteNoList[l_bStringNo] + 12 > l_bNowNote)
                        {
                            l_bNewNote = (byte)(l_bNowNote + 24);
                        }
                        else if (m_0FretDefaultNoteNoList[l_bStringNo] + 24 > l_bNowNote)
                        {
                            l_bNewNote = m_0FretDefaultNoteNoProminyList[l_bStringNo];
                        }
                        else
                        {
                            l_bNewNote = l_bNowNote;
                        }
                        m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStringNo] = l_bNewNote;
                    }
                    SetOpenNoteSetting();
                    break;
                default:
                    // 標準の音域へ戻す
                    for (byte l_bStringNo = 0; l_bStringNo < 6; l_bStringNo++)
                    {
                        byte l_bNowNote = m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStringNo];
                        byte l_bNewNote;
                        // Back to standard: 24 or more above → −24 (91 becomes 67); 12 to 23 above
                        // → standard; lower notes unchanged.
                        if (m_0FretDefaultNoteNoList[l_bStringNo] + 24 <= l_bNowNote)
                        {
                            l_bNewNote = (byte)(l_bNowNote - 24);
                        }
                        else if (m_0FretDefaultNoteNoList[l_bStringNo] + 12 <= l_bNowNote)
                        {
                            l_bNewNote = m_0FretDefaultNoteNoList[l_bStringNo];
                        }
                        else
                        {
                            l_bNewNote = l_bNowNote;
                        }
                        m_cMidiSetting.m_cOpenNoteNumber.m_bDefNum[l_bStringNo] = l_bNewNote;
                    }
                    SetOpenNoteSetting();
                    break;
            }

            switch (m_cMidiSetting.m_cPitchOutType.m_bPitchOutType)
            {
                case EPitchOutType.PHLegato1Channel:
                    // 全弦を1チャンネルにまとめる
                    for (byte l_bStringNo = 0; l_bStringNo < 6; l_bStringNo++)
                    {
                        // One-channel mode: every string on channel 0.
                        m_cMidiSetting.m_cStringMidiChannel.m_bChannel[l_bStringNo] = 0;
                    }
                    SetMidiChannelSetting();
                    break;
                case EPitchOutType.PHLegato6Channel:
                    // 弦ごとにチャンネルを分ける
                    for (byte l_bStringNo = 0; l_bStringNo < 6; l_bStringNo++)
                    {
                        // Six-channel mode: string i on channel i.
                        m_cMidiSetting.m_cStringMidiChannel.m_bChannel[l_bStringNo] = l_bStringNo;
                    }
                    SetMidiChannelSetting();
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
