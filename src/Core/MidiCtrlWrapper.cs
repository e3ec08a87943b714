/*
 * Sends MIDI to a Windows output device through winmm.dll and plays a time-ordered queue of events
 * on its own clock thread. Callers open a device, fill the queue with AddPlayQue and start the
 * clock with TimerControl(true). PlayClock then dequeues each event once its m_iPlayTime in ms has
 * passed since the clock started; MIDI events go out through SendMidiEvent and position events go
 * to subscribers. m_cQueLock guards the queue and the current cancellation source, while
 * m_cDeviceLock guards the device handle so that sending and closing never overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace DataGuitarist
{
    /// <summary>
    /// 演奏位置イベント（eStartPoint, ePlayPoint, eEndPoint）の通知先
    /// </summary>
    public delegate void MidiCtrlTickReceive(MidiPlayState a_ePlayState, Int32 a_Int32Tick);

    /// <summary>
    /// MIDI出力ポート（ポート選択画面の結果）
    /// </summary>
    public class MidiDevice
    {
        public int m_sDeviceNumber;
        public string m_sDeviceName = "";
    }

    /// <summary>
    /// winmm.dll によるMIDI出力と、1msの演奏クロック
    /// 演奏キューは先入れ先出し。クロックは出力時刻(ms)になったイベントを先頭から送信し、
    /// 演奏位置イベントはロックを持たずに MidiCtrlTickReceiveDelegate で返す。
    /// </summary>
    public class MidiCtrlWrapper
    {
        #region winmm.dll
        [DllImport("winmm.dll")]
        private static extern int midiOutGetNumDevs();

        [DllImport("winmm.dll", CharSet = CharSet.Unicode, EntryPoint = "midiOutGetDevCapsW")]
        private static extern int midiOutGetDevCaps(UIntPtr uDeviceID, ref MIDIOUTCAPS lpMidiOutCaps, int cbMidiOutCaps);

        [DllImport("winmm.dll")]
        private static extern int midiOutOpen(out IntPtr lphmo, int uDeviceID, IntPtr dwCallback, IntPtr dwInstance, int dwFlags);

        [DllImport("winmm.dll")]
        private static extern int midiOutClose(IntPtr hmo);

        [DllImport("winmm.dll")]
        private static extern int midiOutReset(IntPtr hmo);

        [DllImport("winmm.dll")]
        private static extern int midiOutShortMsg(IntPtr hmo, int dwMsg);

        [DllImport("winmm.dll")]
        private static extern int midiOutPrepareHeader(IntPtr hmo, IntPtr lpMidiOutHdr, int cbMidiOutHdr);

        [DllImport("winmm.dll")]
        private static extern int midiOutUnprepareHeader(IntPtr hmo, IntPtr lpMidiOutHdr, int cbMidiOutHdr);

        [DllImport("winmm.dll")]
        private static extern int midiOutLongMsg(IntPtr hmo, IntPtr lpMidiOutHdr, int cbMidiOutHdr);

        [DllImport("winmm.dll")]
        private static extern int timeBeginPeriod(int uPeriod);

        [DllImport("winmm.dll")]
        private static extern int timeEndPeriod(int uPeriod);

        /// <summary>
        /// A managed mirror of the native capabilities struct, filled by midiOutGetDevCaps using
        /// the size passed in; field order and sizes must match, and szPname is a fixed
        /// 32-character buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct MIDIOUTCAPS
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public ushort wTechnology;
            public ushort wVoices;
            public ushort wNotes;
            public ushort wChannelMask;
            public uint dwSupport;
        }

        /// <summary>
        /// Sequential layout so that Marshal.StructureToPtr produces the native header; dwReserved
        /// is marshalled as an inline array of 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MIDIHDR
        {
            public IntPtr lpData;
            public int dwBufferLength;
            public int dwBytesRecorded;
            public IntPtr dwUser;
            public int dwFlags;
            public IntPtr lpNext;
            public IntPtr reserved;
            public int dwOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public IntPtr[] dwReserved;
        }

        /// <summary>
        /// The result midiOutUnprepareHeader returns while the driver is still sending the buffer.
        /// </summary>
        private const int MIDIERR_STILLPLAYING = 65;
        #endregion

        public event MidiCtrlTickReceive MidiCtrlTickReceiveDelegate;

        // 演奏キューとクロックの切り替えはこのロックで守る
        private readonly object m_cQueLock = new object();
        /// <summary>
        /// Events leave only from the head, so they must be enqueued in non-decreasing m_iPlayTime.
        /// An event with an earlier time that sits behind a later one waits until the later one is
        /// due.
        /// </summary>
        private readonly Queue<CNOTEEVENT> m_cPlayQue = new Queue<CNOTEEVENT>();
        // 動いているクロックの停止要求（停止中はnull）
        private CancellationTokenSource m_cClockCancel;
        // デバイスの送信と閉じる処理はこのロックで守る
        private readonly object m_cDeviceLock = new object();
        private IntPtr m_hMidiOut = IntPtr.Zero;

        /// <summary>
        /// 初期化：演奏キューを空にする
        /// </summary>
        public void Init()
        {
            // Only the queue is cleared; an open device and a running clock are left as they are.
            ClearPlayQue();
        }

        /// <summary>
        /// 出力デバイスを開く（開いていれば何もしない）。0:成功、それ以外はmidiOutOpenのエラーコード
        /// </summary>
        public int OpenMidiOutDevice(int in_iDeviceNo)
        {
            lock (m_cDeviceLock)
            {
                // A second call returns 0 and keeps the handle already open, even when a different
                // device number is passed.
                if (IntPtr.Zero != m_hMidiOut)
                {
                    return 0;
                }
                IntPtr l_hMidiOut;
                int l_iResult = midiOutOpen(out l_hMidiOut, in_iDeviceNo, IntPtr.Zero, IntPtr.Zero, 0);
                if (0 == l_iResult)
                {
                    m_hMidiOut = l_hMidiOut;
                }
                return l_iResult;
            }
        }

        /// <summary>
        /// 鳴っている音を止めてデバイスを閉じる（閉じていれば何もしない）
        /// </summary>
        public void CloseMidiOutDevice()
        {
            lock (m_cDeviceLock)
            {
                if (IntPtr.Zero != m_hMidiOut)
                {
                    // midiOutReset turns off sounding notes before the handle is closed. Clearing
                    // m_hMidiOut afterwards makes later sends return early.
                    midiOutReset(m_hMidiOut);
                    midiOutClose(m_hMidiOut);
                    m_hMidiOut = IntPtr.Zero;
                }
            }
        }

        public void AddPlayQue(CNOTEEVENT in_cEvent)
        {
            lock (m_cQueLock)
            {
                m_cPlayQue.Enqueue(in_cEvent);
            }
        }

        public void ClearPlayQue()
        {
            lock (m_cQueLock)
            {
                m_cPlayQue.Clear();
            }
        }

        /// <summary>
        /// true:演奏クロックを0から開始する（動いているクロックは止める）false:止める
        /// クロックのスレッドは待たない（演奏位置イベントの通知中に呼ばれるため）
        /// </summary>
        public void TimerControl(bool in_bStart)
        {
            CancellationTokenSource l_cClockCancel = null;
            lock (m_cQueLock)
            {
                if (null != m_cClockCancel)
                {
                    // The old thread is only signalled: it sees the cancellation at its next check
                    // and exits, while the new thread starts a fresh Stopwatch at 0 ms.
                    m_cClockCancel.Cancel();
                    m_cClockCancel = null;
                }
                if (in_bStart)
                {
                    l_cClockCancel = new CancellationTokenSource();
                    m_cClockCancel = l_cClockCancel;
                }
            }
            if (null != l_cClockCancel)
            {
                // The lambda captures the local source, so the thread keeps its token even after
                // m_cClockCancel is replaced.
                Thread l_cThread = new Thread(() => PlayClock(l_cClockCancel.Token));
                l_cThread.IsBackground = true;
                l_cThread.Start();
            }
        }

        /// <summary>
        /// 1msごとに、出力時刻になったイベントを先頭から送信・通知する
        /// </summary>
        private void PlayClock(CancellationToken in_cCancel)
        {
            bool l_bWindows = OperatingSystem.IsWindows();
            if (l_bWindows)
            {
                // Raises the system timer resolution to 1 ms so that Thread.Sleep(1) wakes close
                // to 1 ms; the matching timeEndPeriod runs when the loop ends.
                timeBeginPeriod(1);
            }
            Stopwatch l_cStopwatch = Stopwatch.StartNew();
            while (!in_cCancel.IsCancellationRequested)
            {
                // The time is sampled once per pass, and every event due at that moment is drained
                // before sleeping. With events at 0, 0 and 5 ms and now = 3, the first two are
                // handled.
                long l_lNow = l_cStopwatch.ElapsedMilliseconds;
                while (true)
                {
                    CNOTEEVENT l_cEvent = null;
                    lock (m_cQueLock)
                    {
                        // Cancellation is checked again under the lock, so a thread that
                        // TimerControl has cancelled takes no further events.
                        if (!in_cCancel.IsCancellationRequested && 0 < m_cPlayQue.Count && l_lNow >= m_cPlayQue.Peek().m_iPlayTime)
                        {
                            l_cEvent = m_cPlayQue.Dequeue();
                        }
                    }
                    if (null == l_cEvent)
                    {
                        break;
                    }
                    // Handlers run on this clock thread. Because m_cQueLock is not held here, they
                    // can call AddPlayQue, ClearPlayQue or TimerControl.
                    if (MidiPlayState.eStartPoint <= l_cEvent.m_eEventType)
                    {
                        MidiCtrlTickReceiveDelegate?.Invoke(l_cEvent.m_eEventType, l_cEvent.m_iPlayTick);
                    }
                    else
                    {
                        SendMidiEvent(l_cEvent);
                    }
                }
                Thread.Sleep(1);
            }
            if (l_bWindows)
            {
                timeEndPeriod(1);
            }
        }

        /// <summary>
        /// MIDIイベントを開いているデバイスに送信する
        /// </summary>
        private void SendMidiEvent(CNOTEEVENT in_cEvent)
        {
            lock (m_cDeviceLock)
            {
                if (IntPtr.Zero == m_hMidiOut)
                {
                    return;
                }
                // GM reset, GS reset and GS parameter events become system exclusive messages;
                // every other type falls through to the short message below.
                byte[] l_bSysEx = MakeSystemExclusive(in_cEvent);
                if (null != l_bSysEx)
                {
                    SendSystemExclusive(l_bSysEx);
                    return;
                }
                int l_iStatus;
                int l_iData2 = in_cEvent.m_bData2;
                switch (in_cEvent.m_eEventType)
                {
                    case MidiPlayState.eNoteOff: l_iStatus = 0x80; break;
                    case MidiPlayState.eNoteOn: l_iStatus = 0x90; break;
                    case MidiPlayState.ePolyKeyPress: l_iStatus = 0xA0; break;
                    case MidiPlayState.eControlChange: l_iStatus = 0xB0; break;
                    // Program change is a two-byte message, so the third byte is forced to 0.
                    case MidiPlayState.eProgramChange: l_iStatus = 0xC0; l_iData2 = 0; break;
                    case MidiPlayState.ePitchBend: l_iStatus = 0xE0; break;
                    // Types with no case here, such as eTempoChange, are dropped.
                    default: return;
                }
                // Packs status and channel into the low byte, data1 into the next byte and data2
                // into the third. For example, note on, channel 2, note 64, velocity 100 gives
                // 0x92 | 0x4000 | 0x640000 = 0x644092.
                midiOutShortMsg(m_hMidiOut, (l_iStatus | (0x0F & in_cEvent.m_bChannel)) | (in_cEvent.m_bData1 << 8) | (l_iData2 << 16));
            }
        }

        private void SendSystemExclusive(byte[] in_bMessage)
        {
            int l_iHeaderSize = Marshal.SizeOf<MIDIHDR>();
            // The driver reads the message and header from unmanaged memory, so both are allocated
            // with AllocHGlobal and freed in finally.
            IntPtr l_pData = Marshal.AllocHGlobal(in_bMessage.Length);
            IntPtr l_pHeader = Marshal.AllocHGlobal(l_iHeaderSize);
            try
            {
                Marshal.Copy(in_bMessage, 0, l_pData, in_bMessage.Length);
                MIDIHDR l_sHeader = new MIDIHDR();
                l_sHeader.lpData = l_pData;
                l_sHeader.dwBufferLength = in_bMessage.Length;
                l_sHeader.dwBytesRecorded = in_bMessage.Length;
                l_sHeader.dwReserved = new IntPtr[8];
                Marshal.StructureToPtr(l_sHeader, l_pHeader, false);
                if (0 == midiOutPrepareHeader(m_hMidiOut, l_pHeader, l_iHeaderSize))
                {
                    // After a successful send, the unprepare call is repeated until it stops
                    // returning MIDIERR_STILLPLAYING, so the buffers are not freed while the
                    // driver still uses them; m_cDeviceLock is held throughout.
                    if (0 == midiOutLongMsg(m_hMidiOut, l_pHeader, l_iHeaderSize))
                    {
                        // 送信が終わるまで待つ
                        while (MIDIERR_STILLPLAYING == midiOutUnprepareHeader(m_hMidiOut, l_pHeader, l_iHeaderSize))
                        {
                            Thread.Sleep(1);
                        }
                    }
                    else
                    {
                        // A failed send still unprepares the header before the memory is freed.
                        midiOutUnprepareHeader(m_hMidiOut, l_pHeader, l_iHeaderSize);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(l_pHeader);
                Marshal.FreeHGlobal(l_pData);
            }
        }

        /// <summary>
        /// GMリセット、GSリセット、GSパラメータ設定のシステムエクスクルーシブ（それ以外はnull）
        /// GSパラメータ: F0 41 10 42 12 40 2x data1 data2 sum F7
        /// x はチャンネルのパート（MIDI Ch1-9→1-9, Ch10→0, Ch11-16→A-F）、sumはローランドのチェックサム
        /// </summary>
        public static byte[] MakeSystemExclusive(CNOTEEVENT in_cEvent)
        {
            switch (in_cEvent.m_eEventType)
            {
                case MidiPlayState.eGMReset:
                    return new byte[] { 0xF0, 0x7E, 0x7F, 0x09, 0x01, 0xF7 };
                case MidiPlayState.eGSReset:
                    return new byte[] { 0xF0, 0x41, 0x10, 0x42, 0x12, 0x40, 0x00, 0x7F, 0x00, 0x41, 0xF7 };
                case MidiPlayState.eGSSystemExclusive:
                    int l_iChannel = 0x0F & in_cEvent.m_bChannel;
                    // With the zero-based channel, channel 9 gives part 0 (address 0x20) and
                    // channel 10 gives part 10 (address 0x2A).
                    int l_iPart = (9 > l_iChannel) ? l_iChannel + 1 : (9 == l_iChannel ? 0 : l_iChannel);
                    byte l_bAddress = (byte)(0x20 | l_iPart);
                    int l_iSum = 0x40 + l_bAddress + in_cEvent.m_bData1 + in_cEvent.m_bData2;
                    // Example: channel 0 (address 0x21), data1 0x15 and data2 0 give a sum of 0x40
                    // + 0x21 + 0x15 = 118, so the checksum is (128 - 118) % 128 = 10. The outer %
                    // 128 turns a sum divisible by 128 into 0 instead of 128.
                    byte l_bCheckSum = (byte)((128 - l_iSum % 128) % 128);
                    return new byte[] { 0xF0, 0x41, 0x10, 0x42, 0x12, 0x40, l_bAddress, in_cEvent.m_bData1, in_cEvent.m_bData2, l_bCheckSum, 0xF7 };
                default:
                    return null;
            }
        }

        /// <summary>
        /// 出力デバイス数
        /// </summary>
        public int GetMidiOutDeviceCount()
        {
            return midiOutGetNumDevs();
        }

        /// <summary>
        /// 出力デバイス名（取得できなければ空文字）
        /// </summary>
        public string GetMidiOutDeviceName(int in_iDeviceNo)
        {
            MIDIOUTCAPS l_sCaps = new MIDIOUTCAPS();
            // The device number is passed as an unsigned pointer-sized id; any non-zero result
            // yields the empty name.
            if (0 == midiOutGetDevCaps((UIntPtr)(uint)in_iDeviceNo, ref l_sCaps, Marshal.SizeOf<MIDIOUTCAPS>()))
            {
                return l_sCaps.szPname;
            }
            return "";
        }
    }
}
