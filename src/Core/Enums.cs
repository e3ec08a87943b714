/*
 * Declares the enumerations shared by the player, the grid and the settings. MidiPlayState depends
 * on member order. EPitchOutType is stored by name in the stroke list file.
 */
namespace DataGuitarist
{
    /// <summary>
    /// 演奏キューのイベント種別
    /// eStartPoint 以降は演奏位置の通知（UiCursorSet は eStartPoint 以上を位置通知として扱う）ので、最後に置く
    /// </summary>
    public enum MidiPlayState
    {
        eNoteOff,
        eNoteOn,
        ePolyKeyPress,
        eControlChange,
        eProgramChange,
        ePitchBend,
        /// <summary>
        /// Neither SendMidiEvent nor MakeSystemExclusive handles this value, so the clock sends
        /// nothing to the device for it.
        /// </summary>
        eTempoChange,
        /// <summary>
        /// This and the next two values are sent as system exclusive messages built by
        /// MidiCtrlWrapper.MakeSystemExclusive.
        /// </summary>
        eGMReset,
        eGSReset,
        eGSSystemExclusive,
        /// <summary>
        /// PlayClock passes any value from here onward to MidiCtrlTickReceiveDelegate instead of
        /// the device. A MIDI event type added after this member would therefore be reported rather
        /// than sent.
        /// </summary>
        eStartPoint,
        ePlayPoint,
        eEndPoint,
    }

    /// <summary>弦の演奏状態</summary>
    public enum STSTATUS
    {
        Z_OFF,
        Z_ON,
        Z_ONPITCH,
        Z_MUTE,
    }

    /// <summary>フレットイベントとピックイベントを合わせたイベント</summary>
    public enum FRETPICKEVENT
    {
        E_NON,
        E_FRETON,
        E_HammFRETON,
        E_HammFRETONForce,
        E_HammFRETONPH,
        E_SlideFRETONPH,
        E_FRETONandPICK,
        E_LeftMUTE,
        E_FRETONandRightMUTE,
        E_LeftMUTEandPICK,
        E_PICK,
        E_RightMUTE,
    }

    /// <summary>ノートオフの種類</summary>
    public enum ENOTEOFFTYPE
    {
        E_NON,
        E_NOTEOFF,
        E_DelayOFF,
    }

    /// <summary>演奏処理の種類</summary>
    public enum EPLAYEVENTTYPE
    {
        E_NON,
        E_NOTEON,
        E_HAMMNOTEON,
        E_SLIDENOTEON,
        E_AIRPICK,
        E_AIRPICKRIGHTMUTE,
        E_PITCH,
    }

    /// <summary>フレット列の解析結果</summary>
    public enum FRETEVENT
    {
        E_NON,
        E_FRETON,
        E_HammFRETON,
        E_SlideFRETON,
        E_MUTE,
        E_MuteFRET,
    }

    /// <summary>ピック列の解析結果</summary>
    public enum PICKEVENT
    {
        E_NON,
        E_PICK,
        E_MUTE,
        E_MUTEStrenth,
    }

    /// <summary>ストロークの向き</summary>
    public enum STROKEUPDOWN
    {
        /// <summary>
        /// E_NOSTROKE is the initial value of CStrokeStatus.m_eStroke.
        /// </summary>
        E_NOSTROKE,
        E_AUTO,
        E_DOWN,
        E_UP,
    }

    /// <summary>再生状態</summary>
    public enum PLAYSTATUS
    {
        /// <summary>
        /// E_STOP is the initial state held by CPlayStatus.
        /// </summary>
        E_STOP,
        E_PLAY,
        E_STOPWAIT,
    }

    /// <summary>演奏中に予約する操作（eNon:予約なし）</summary>
    public enum OPERATIONCOMMAND
    {
        /// <summary>
        /// COperationReserve.InitCommand resets the command to this value.
        /// </summary>
        eNon,
        eStop,
        eTickChange,
    }

    /// <summary>ピッチの出力方法</summary>
    public enum EPitchOutType
    {
        /// <summary>
        /// PitchBend is the default set by CPitchOutType.init.
        /// </summary>
        PitchBend,
        PolyExUpOnly,
        PolyExDownOnly,
        PHLegato1Channel,
        PHLegato6Channel,
    }

    /// <summary>5択ラジオボタンの選択値</summary>
    public enum NumberEnum5
    {
        One,
        Two,
        Three,
        Four,
        Five,
    }

    /// <summary>MIDI Message タブから送信する設定の種類</summary>
    public enum MidiSettingSendState
    {
        eGMReset,
        eGSReset,
        eProgramChange,
        ePitchBend,
        eGSPitchBendUp,
        eGSPitchBendDown,
        eAllNotOffResetAllController,
        eProminyMultiSetting,
    }

    /// <summary>1チャンネルレガート時のハンマリング・プリング・ミュートの判定</summary>
    public enum PHHammOrPullMute
    {
        eNon,
        eAirPick,
        eAirPickRightMute,
        eHummOrPull,
    }

    /// <summary>DataGridScrollSynchronizer の同期方向</summary>
    public enum SynchronizeDirection
    {
        /// <summary>
        /// Vertical is the only direction.
        /// </summary>
        Vertical,
    }
}
