/*
 * Mirrors Unity's Input into static properties refreshed once per frame, and can swap those values
 * for recorded "virtual" input, so game code reading this class sees either live or replayed
 * input. Update chooses the source from GameConfig.Default.useVirtualInput: the live path copies
 * Input, and while recording it first compares Input with last frame's cached values and stores
 * each change as a keyframe stamped with its frame offset from the recording start. The virtual
 * path applies one VirtualInput per frame, taken from SetVirtualInput or from the playback list by
 * frame count. Recordings become a length-prefixed byte list, compressed and base64-encoded. Init
 * must run before the first Update, and the Get* methods read per-name caches that are filled on
 * first request and refreshed by each Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InputInterface
{//使之有静态构造函数
    /// <summary>
    /// All state is static, so the private constructor only keeps callers from creating instances.
    /// </summary>
    private InputInterface() { }
    public enum Mode
    {
        NORMAL,
        VIRTUAL
    }
    /// <summary>
    /// Update overwrites this every frame from GameConfig.Default.useVirtualInput, so assigning it
    /// directly lasts only until the next Update.
    /// </summary>
    public static Mode mode = Mode.NORMAL;

    /// <summary>
    /// The pending virtual input for the next virtual-mode Update. _UpdateFromVirtualInput sets it
    /// to null after applying it, so a value applies for one frame. During playback, the playback
    /// result replaces it.
    /// </summary>
    private static VirtualInput virtualInput_ = null;

    /// <summary>
    /// Frame clock for recording offsets and playback timing. Update increments it as its last
    /// step, so during an Update it equals the number of earlier Updates.
    /// </summary>
    private static int updateCnt_ = 0;
    //记录录制中，从第几帧开始录入, 计算每个录入输入，是第几帧开始，它的差值
    static int recordingStartUpdateCnt_ = 0;
    //录制过程中，录制的每个虚拟输入
    static List<VirtualInputKeyframe> recordingVirtualInputList_ = new List<VirtualInputKeyframe>();
    //在每一帧中，接受和存储的各种输入
    #region public member
    public static Vector3 acceleration { get; private set; }

    public static int accelerationEventCount { get; private set; }

    /// <summary>
    /// Init sizes this buffer at 20, and it grows only when more events arrive in one frame.
    /// Entries at or past accelerationEventCount keep stale data from earlier frames.
    /// </summary>
    public static AccelerationEvent[] accelerationEvents { get; private set; }

    public static bool anyKey { get; private set; }

    public static bool anyKeyDown { get; private set; }

    /// <summary>
    /// Pass-through properties like this one read and write Unity's Input directly instead of a
    /// cached copy, so they are not affected by virtual mode.
    /// </summary>
    public static bool backButtonLeavesApp
    {
        get { return Input.backButtonLeavesApp; }
        set { Input.backButtonLeavesApp = value; }
    }

    public static Compass compass { get; private set; }
    public static bool compensateSensors
    {
        get { return Input.compensateSensors; }
        set { Input.compensateSensors = value; }
    }
    public static Vector2 compositionCursorPos
    {
        get { return Input.compositionCursorPos; }
        set { Input.compositionCursorPos = value; }
    }

    public static string compositionString { get; private set; }
    public static DeviceOrientation deviceOrientation{ get; private set; }

    public static Gyroscope gyro{ get; private set; }

    public static IMECompositionMode imeCompositionMode
    {
        get { return Input.imeCompositionMode; }
        set { Input.imeCompositionMode = value; }
    }

    public static bool imeIsSelected    { get; private set; }
    public static string inputString    { get; private set; }

    public static Vector3 mousePosition { get; private set; }
    public static bool mousePresent { get; private set; }
    public static Vector2 mouseScrollDelta { get; private set; }

    public static bool multiTouchEnabled
    {
        get { return Input.multiTouchEnabled; }
        set { Input.multiTouchEnabled = value; }
    }
    public static bool simulateMouseWithTouches
    {
        get { return Input.simulateMouseWithTouches; }
        set { Input.simulateMouseWithTouches = value; }
    }

    public static bool stylusTouchSupported{ get; private set; }

    public static int touchCount { get; private set; }
    /// <summary>
    /// The array is reused and grown only when needed, so only the first touchCount entries are
    /// current.
    /// </summary>
    public static Touch[] touches { get; private set; }

    public static int virtualTouchCount { get; private set; }
    /// <summary>
    /// Filled only in virtual mode. Init gives it 5 slots with fingerIds 0 to 4, and
    /// _UpdateFromVirtualInput replaces it with a larger array when a frame carries more touches.
    /// </summary>
    public static VirtualTouch[] virtualTouches { get; private set; }


    public static bool touchPressureSupported { get; private set; }
    public static bool touchSupported { get; private set; }
    #endregion
    
    //额外允许输入的一些东西
    public static string cheatString { get; private set; }


    //----------------
    //输入录制与回放
    //当前是否录入了“虚拟输入”
    public static bool isRecordingInput    { get; private set; }
    //当前是否输入了 虚拟输入
    public static bool isPlayingInput { get; private set; }

    #region 输入录制与回放

    /// <summary>
    /// Must run before the first Update, because _UpdateFromInput reads accelerationEvents.Length
    /// and touches.Length and would throw NullReferenceException on null arrays. touches starts as
    /// a copy of the current Unity touches, so its length equals the touch count at that moment.
    /// </summary>
    public static void Init()
    {
        accelerationEvents = new AccelerationEvent[20];
        touches = (Touch[])Input.touches.Clone();
        virtualTouches = new VirtualTouch[5];
        for (int i = 0; i < virtualTouches.Length; ++i)
        {
            virtualTouches[i].fingerId = i;
        }

        isRecordingInput = false;
        isPlayingInput = false;
    }
    /// <summary>
    /// The value is consumed by the next Update in virtual mode and then cleared. While playback is
    /// active, Update replaces it with the playback result, so a value set here is discarded.
    /// </summary>
    public static void SetVirtualInput( VirtualInput virtualInput)
    {
        virtualInput_ = virtualInput;
    }
    /// <summary>
    /// The order matters: fix the frame rate, load input from the chosen source, then advance
    /// updateCnt_. Keyframes recorded or played during this call therefore use the count from
    /// before the increment.
    /// </summary>
    public static void Update()
    {
        cheatString = string.Empty;
        // A nonzero Time.captureFramerate makes Unity advance game time by a fixed 1/50 second per
        // frame, whatever real time passes. Recorded frame offsets then map to the same simulated
        // time on replay.
        if ((isPlayingInput || isRecordingInput) && Time.captureFramerate == 0)
        {
            Time.captureFramerate = 50; //禁止截帧优化
        }
        // Restores real-time stepping once neither recording nor playback is active. This also
        // clears a captureFramerate set elsewhere.
        if(!isPlayingInput && !isRecordingInput && Time.captureFramerate != 0)
        {
            Time.captureFramerate = 0;
        }

        // StartRecordInput sets the flag false, StartPlayInput sets it true and StopPlayInput sets
        // it false, so those calls decide which branch runs from the next frame.
        mode = GameConfig.Default.useVirtualInput ? Mode.VIRTUAL : Mode.NORMAL;
        switch (mode)
        {
            case Mode.NORMAL:
                _UpdateFromInput();
                break;
            case Mode.VIRTUAL:
                _UpdateFromVirtualInput();
                break;
            default:
                break;
        }
        //----
        //放到最后
        updateCnt_++;
    }

    /// <summary>
    /// Forces live input and discards any earlier recording. Save it first with
    /// SaveRecordInputsByString if it is still needed. Keyframe offsets are measured from the
    /// updateCnt_ stored here, so the first Update after this call has offset 0.
    /// </summary>
    public static void StartRecordInput()
    {
        if (isRecordingInput)
            StopRecordInput();
        GameConfig.Default.useVirtualInput = false;

        recordingStartUpdateCnt_ = updateCnt_;
        recordingVirtualInputList_.Clear();

        isRecordingInput = true;
    }
    public static void StopRecordInput()
    {
        isRecordingInput = false;
    }
    /// <summary>
    /// Layout: a 4-byte total length from BitConverter, then the version string, the recording
    /// start frame, the keyframe count, and for each keyframe its int offset followed by that
    /// VirtualInput's own encoding. The length counts the body only. For example, a 100-byte body
    /// gets a header holding 100, for 104 bytes in all. DecodeRecordInputs reads the header back
    /// with ByteEncoder.DecodeInt.
    /// </summary>
    public static List<byte> EncodeRecordInputs()
    {
        string version = CUR_VERSION;
        List<byte> bytes = new List<byte>();
        //----写入数据
        ByteEncoder.EncodeString(bytes, version);
        ByteEncoder.EncodeInt(bytes, recordingStartUpdateCnt_);
        ByteEncoder.EncodeInt(bytes, recordingVirtualInputList_.Count);
        foreach( VirtualInputKeyframe keyframe in  recordingVirtualInputList_)
        {
            ByteEncoder.EncodeInt(bytes, keyframe.updateCnt);
            bytes.AddRange(keyframe.vinput.Encode());
        }
        //----加头
        bytes.InsertRange(0, BitConverter.GetBytes(bytes.Count));
        
        return bytes;
    }
    //限制：目前没有添加输入代码兼容机制，会检查每个版本的兼容性；如果不兼容解码将会失败
    public static List<VirtualInputKeyframe> DecodeRecordInputs( byte[] bytes )
    {
        // The length header is read first only to move startIdx past it. The version string that
        // follows then selects the decoder.
        int startIdx = 0;
        int totalLen = ByteEncoder.DecodeInt(bytes, ref startIdx);

        string version = ByteEncoder.DecodeString(bytes, ref startIdx);
        // VERSION_001 is the only version recognised. Any other string returns null, and callers
        // such as LoadRecordInputsFromString pass that null on.
        if (version == VERSION_001)
        {
            return _DecodeRecordInputs_v001(bytes, ref startIdx);
        }
        return null;
    }
    /// <summary>
    /// Reads the recording start frame into the shared recordingStartUpdateCnt_, replacing the
    /// current recording's value, then the keyframe count. A negative count returns null and zero
    /// gives an empty list. Each keyframe reads its offset, then lets a new VirtualInput decode
    /// itself, which advances startIdx for the next read.
    /// </summary>
    static List<VirtualInputKeyframe> _DecodeRecordInputs_v001( byte[] bytes, ref int startIdx )
    {
        recordingStartUpdateCnt_ = ByteEncoder.DecodeInt(bytes, ref startIdx);
        int cnt = ByteEncoder.DecodeInt(bytes, ref startIdx);
        if (cnt < 0)
            return null;
        List<VirtualInputKeyframe> newList = new List<VirtualInputKeyframe>();
        for (int i = 0; i < cnt; ++i)
        {
            VirtualInputKeyframe keyframe = new VirtualInputKeyframe();
            keyframe.updateCnt = ByteEncoder.DecodeInt(bytes, ref startIdx);
            keyframe.vinput = new VirtualInput();
            keyframe.vinput.Decode(bytes, ref startIdx);
            newList.Add(keyframe);
        }
        return newList;
    }

    /// <summary>
    /// Stopping both modes first means no keyframe is appended during encoding, and live input
    /// takes over from the next Update. The pipeline is encode, then compress, then base64.
    /// </summary>
    public static string SaveRecordInputsByString()
    {
        //----先停掉所有的 模式
        StopRecordInput();
        StopPlayInput();

        byte[] bytes = EncodeRecordInputs().ToArray();
        byte[] compressedBytes = CompressUtil.Compress(bytes);
        string saveString = Convert.ToBase64String(compressedBytes);

        return saveString;
    }
    /// <summary>
    /// Reverses SaveRecordInputsByString: base64 decode, decompress, then decode keyframes.
    /// Convert.FromBase64String throws FormatException on malformed text. An unrecognised version
    /// returns null. Playback does not start here, so the caller passes the list to StartPlayInput.
    /// </summary>
    public static List<VirtualInputKeyframe> LoadRecordInputsFromString( string base64String)
    {
        StopRecordInput();
        StopPlayInput();

        // Trim removes whitespace around the text before base64 decoding.
        base64String = base64String.Trim();

        byte[] compressedBytes = Convert.FromBase64String(base64String);
        byte[] bytes = CompressUtil.Decompress(compressedBytes);
        //解码虚拟输入
        return DecodeRecordInputs(bytes);   //压缩过后再转base64
    }

    /// <param name="inputList">输入数据列表</param>
    /// <param name="autoStop">结束后自动退出回放输入模式</param>
    /// <param name="onEnd">回放结束时执行回调</param>
    public static void StartPlayInput(List < VirtualInputKeyframe > inputList, bool autoStop = true, Action onEnd = null)
    {
        if (isPlayingInput)
            StopPlayInput();
        GameConfig.Default.useVirtualInput = true;

        //允许一段时间让加载关卡完成，否则初始生成可能有误。
        //回放应该是和游戏状态相关联
        //----可以理解为直接回放状态，每次循环到关卡开始的时候就回放
        //----提供一个接口，让游戏状态重置时，回放可以重置
        //从发射子弹开始，生成子成，到子弹结束移除子弹
        //移除子弹后，如果用户使用虚拟输入，关卡状态重置，子弹生成，再把虚拟输入输入，刚好发射下一发子弹
        int offsetUpdateCnt = 10;
        // Keyframe offset 0 plays 10 Updates after this call. For example, if updateCnt_ is 200,
        // the Update at count 210 has curIdx 0, and a keyframe with offset 35 becomes due at 245.
        playingStartUpdateCnt_ = updateCnt_ + offsetUpdateCnt;

        curPlayingVirtualInputIdx_ = 0;
        // When the list is non-null, it is copied below before the synthetic first keyframe is
        // inserted, so the caller's list is not modified.
        playingVirtualInputList_ = inputList;

        isPlayingInput = true;

        autoStop_ = autoStop;
        onPlayEnd_ = onEnd;


        // With a null list, playback stays active: every virtual-mode frame takes the empty-input
        // path, and onEnd is not invoked.
        if (playingVirtualInputList_ != null)
        {
            // A synthetic keyframe at offset 0 sets mousePresent to true, and every other field is
            // whatever a new VirtualInput holds. It takes index 0, so each recorded keyframe sits
            // one index later.
            VirtualInputKeyframe firstInput = new VirtualInputKeyframe();
            firstInput.updateCnt = 0;
            firstInput.vinput = new VirtualInput();
            firstInput.vinput.mousePresent = true;

            playingVirtualInputList_ = new List<VirtualInputKeyframe>(playingVirtualInputList_);
            playingVirtualInputList_.Insert(0, firstInput);
        }
    }
    /// <summary>
    /// Does not reset the playback list, the index or the end callback. It only returns the next
    /// Update to live input and clears the flag.
    /// </summary>
    public static void StopPlayInput()
    {
        GameConfig.Default.useVirtualInput = false;
        isPlayingInput = false;
    }
    /*
	 * 记录录制的虚拟输入
	 */
    private static VirtualInput.AnchorType _GetAnchorByKey()
    {
        // Returns CENTER unconditionally, so every recorded position is stored relative to the
        // centre anchor.
        return VirtualInput.AnchorType.CENTER;
    }
    /// <summary>
    /// Modifies the passed VirtualInput in place, then appends it with an offset from the recording
    /// start. Positions are divided by the shorter screen side and converted from bottom-left-based
    /// coordinates to the anchor's. For example, on a 1920x1080 screen, windowSize is 1080, so a
    /// mouse at (540, 810) becomes (0.5, 0.75) before the anchor conversion.
    /// </summary>
    public static void RecordInput(VirtualInput vinput)
    {
        if (vinput == null)
            return;

        //所有虚拟输入全部除以 windowSize
        int windowSize = Mathf.Min(Screen.width, Screen.height);
        // Tells playback to multiply positions by the current shorter side. A point stored at 0.5
        // replays at 540 on a 1080-high screen and at 360 on a 720-high one.
        vinput.needScaleForScreen = true;

        //选择运行锚点
        vinput.anchorType = _GetAnchorByKey();

        //位置必须转换为基于 锚点 的相对值
        vinput.mousePosition = new Vector3(vinput.mousePosition.x / windowSize, vinput.mousePosition.y / windowSize, vinput.mousePosition.z);
        // Only x and y are divided, and z keeps its original value.
        VirtualInput.ConvertPosFromLBTo(vinput.anchorType, ref vinput.mousePosition);

        // Touch positions go through the same divide-then-convert steps. Playback reverses them in
        // the opposite order: convert back, then multiply.
        for (int i = 0; i < vinput.virtualTouches.Length; ++i)
        {
            vinput.virtualTouches[i].position.x /= windowSize;
            vinput.virtualTouches[i].position.y /= windowSize;
            VirtualInput.ConvertPosFromLBTo(vinput.anchorType, ref vinput.virtualTouches[i].position);
        }
        //记录 虚拟输入 和 更改时的帧号码 相对值
        recordingVirtualInputList_.Add(new VirtualInputKeyframe()
        {
            updateCnt = updateCnt_ - recordingStartUpdateCnt_,
            vinput = vinput,
        });
    }

    //--------------------
    //读取数据文件，回放虚拟输入
    static int playingStartUpdateCnt_ = 0;
    //curPlayingVirtualInput_
    static int curPlayingVirtualInputIdx_ = 0;
    //则表示读取的数据里面，有需要进行回放的
    static List<VirtualInputKeyframe> playingVirtualInputList_ = new List<VirtualInputKeyframe>();
    /// <summary>
    /// Called once when playback runs past the end, then cleared, so it does not fire again.
    /// </summary>
    static Action onPlayEnd_ = null;
    /// <summary>
    /// When true, reaching the end calls StopPlayInput. When false, playback stays active and each
    /// later frame returns null.
    /// </summary>
    static bool autoStop_ = true;
    //读取数据文件，回放虚拟输入
    static VirtualInput _PlayVirtualInput()
    {
        // Walks the list by index, one keyframe per call at most. While the index is below Count,
        // it returns the keyframe once it is due. At index Count, it returns a single cleared
        // input and advances. Past Count, it ends playback. With 3 entries, for example, indexes 0
        // to 2 play keyframes, index 3 returns the cleared input, and the next call runs the end
        // branch.
        if (playingVirtualInputList_ == null)
            return null;

        // Frames elapsed since playback start. It is negative during the 10-frame lead-in; for
        // example, the first Update after StartPlayInput gives -10, so no keyframe at offset 0 or
        // later is due yet.
        int curIdx = updateCnt_ - playingStartUpdateCnt_;
        if (curPlayingVirtualInputIdx_ == playingVirtualInputList_.Count)
        {
            //表示需要把值 清0
            curPlayingVirtualInputIdx_++;
            return new VirtualInput().ClearInputForLast();
        }
        else if (curPlayingVirtualInputIdx_ > playingVirtualInputList_.Count)
        {
            //当前找不到需要更新的内容了。
            //说明虚拟输入到达末尾
            if (autoStop_)
                StopPlayInput();
            if (onPlayEnd_ != null)
            {
                onPlayEnd_.Invoke();
                onPlayEnd_ = null;
            }
            return null;
        }

        VirtualInputKeyframe curVirtualInput = playingVirtualInputList_[curPlayingVirtualInputIdx_];
        // Using <= lets a keyframe that fell behind fire late rather than be skipped. Keyframes
        // sharing an offset are therefore applied on consecutive frames in order.
        if (curVirtualInput.updateCnt <= curIdx)
        {
            //表示需要加载当前的输入
            curPlayingVirtualInputIdx_++;
            return curVirtualInput.vinput;
        }
        return null;
    }
    #endregion

    //分为两种模式
    //1.虚拟输入/录制时/回防时
    //  录制时，记下相关的东西
    //  回放时，读取文件，回放输入
    //2.按键时，读取按键
    static void _UpdateFromVirtualInput()
    {
        // During playback, the playback result replaces whatever SetVirtualInput stored, every
        // frame.
        if (isPlayingInput)
        {
            virtualInput_ = _PlayVirtualInput();
        }

        // With no input this frame, only the one-frame flags are cleared: anyKeyDown and the down
        // and up states. Held keys, buttons, axes, positions and touches keep their last values.
        // This is how a key recorded once as pressed stays held until a later keyframe changes it.
        if ( virtualInput_ == null )
        {
            //表示全部的值设置为空
            anyKeyDown = false;
            foreach(string key in buttonDownState.Keys )
            {
                buttonDownState[key].value = false;
            }
            foreach (string key in buttonUpState.Keys)
            {
                buttonUpState[key].value = false;
            }
            foreach (KeyCode key in keyDownState.Keys)
            {
                keyDownState[key].value = false;
            }
            foreach (KeyCode key in keyUpState.Keys)
            {
                keyUpState[key].value = false;
            }

            for (int i = 0; i < mouseDownState.Length; ++i)
            {
                mouseDownState[i] = false;
            }
            for (int i = 0; i < mouseUpState.Length; ++i)
            {
                mouseUpState[i] = false;
            }

            return;
        }
        //转换输入到  左下角
        //所有虚拟输入全部乘以 windowSize
        Vector3 virtualMousePosition = virtualInput_.mousePosition;
        // Vector3 is a struct, so converting the local copy leaves the stored VirtualInput's
        // position unchanged.
        VirtualInput.ConvertPosToLBFrom(virtualInput_.anchorType, ref virtualMousePosition);

        // Recomputed from the current screen, so a resize between frames changes the scale of the
        // next applied input.
        int windowSize = Mathf.Min(Screen.width, Screen.height);
        //----加载输入
        anyKey = virtualInput_.anyKey;
        anyKeyDown = virtualInput_.anyKeyDown;
        inputString = virtualInput_.inputString;

        mousePosition = virtualMousePosition;
        mousePresent  = virtualInput_.mousePresent;
        mouseScrollDelta = virtualInput_.mouseScrollDelta;

        // This property writes through to Unity's Input.simulateMouseWithTouches.
        simulateMouseWithTouches = virtualInput_.simulateMouseWithTouches;

        //不直接对ref结构赋值
        virtualTouchCount = virtualInput_.virtualTouchCount;
        // The array grows only when needed. Entries past virtualTouchCount keep older data.
        if (virtualTouchCount > virtualTouches.Length)
            virtualTouches = new VirtualTouch[virtualTouchCount];
        for (int i = 0; i < virtualTouchCount; ++i)
        {
            virtualTouches[i] = virtualInput_.virtualTouches[i];
            VirtualInput.ConvertPosToLBFrom(virtualInput_.anchorType, ref virtualTouches[i].position);
        }

        touchPressureSupported = virtualInput_.touchPressureSupported;
        touchSupported = virtualInput_.touchSupported;

        //根据虚拟输入的 窗口大小标识，可能做如下修改
        //  扩大为输入时的窗口大小，延伸控件
        //  缩小为输入时的窗口大小，压缩控件
        if (virtualInput_.needScaleForScreen)
        {
            // For example, a stored x of 0.25 on a screen whose shorter side is 720 becomes 180.
            mousePosition = new Vector3(mousePosition.x * windowSize, mousePosition.y * windowSize, mousePosition.z);
            for (int i = 0; i < virtualTouchCount; ++i)
            {
                virtualTouches[i].position.x *= windowSize;
                virtualTouches[i].position.y *= windowSize;
            }
        }
        
        // A null dictionary means the keyframe carries nothing for that category. Only the names
        // present overwrite cached values, and missing names keep earlier values. New names are
        // added so later Get* calls read them from the cache.
        if( virtualInput_.axisState != null )
        {
            foreach (string key in virtualInput_.axisState.Keys)
            {
                if( !axisState.ContainsKey( key ) )
                {
                    axisState[key] = new Wrapper<float>(0);
                }
                axisState[key].value = virtualInput_.axisState[key];
            }
        }
        if (virtualInput_.axisRawState != null)
        {
            foreach (string key in virtualInput_.axisRawState.Keys)
            {
                if (!axisRawState.ContainsKey(key))
                {
                    axisRawState[key] = new Wrapper<float>(0);
                }
                axisRawState[key].value = virtualInput_.axisRawState[key];
            }
        }
        if( virtualInput_.buttonState != null )
        {
            foreach (string key in virtualInput_.buttonState.Keys)
            {
                if (!buttonState.ContainsKey(key))
                {
                    buttonState[key] = new Wrapper<bool>(false);
                }
                buttonState[key].value = virtualInput_.buttonState[key];
            }
        }
        if (virtualInput_.buttonDownState != null)
        {
            foreach ( string key in virtualInput_.buttonDownState.Keys)
            {
                if (!buttonDownState.ContainsKey(key))
                {
                    buttonDownState[key] = new Wrapper<bool>(false);
                }
                buttonDownState[key].value = virtualInput_.buttonDownState[key];
            }
        }
        if (virtualInput_.buttonUpState != null)
        {
            foreach (string key in virtualInput_.buttonUpState.Keys)
            {
                if (!buttonUpState.ContainsKey(key))
                {
                    buttonUpState[key] = new Wrapper<bool>(false);
                }
                buttonUpState[key].value = virtualInput_.buttonUpState[key];
            }
        }
        if (virtualInput_.keyState != null)
        {
            foreach (KeyCode key in virtualInput_.keyState.Keys)
            {
                if (!keyState.ContainsKey(key))
                {
                    keyState[key] = new Wrapper<bool>(false);
                }
                keyState[key].value = virtualInput_.keyState[key];
            }
        }
        if (virtualInput_.keyDownState != null)
        {
            foreach (KeyCode key in virtualInput_.keyDownState.Keys)
            {
                if (!keyDownState.ContainsKey(key))
                {
                    keyDownState[key] = new Wrapper<bool>(false);
                }
                keyDownState[key].value = virtualInput_.keyDownState[key];
            }
        }
        if (virtualInput_.keyUpState != null)
        {
            foreach (KeyCode key in virtualInput_.keyUpState.Keys)
            {
                if (!keyUpState.ContainsKey(key))
                {
                    keyUpState[key] = new Wrapper<bool>(false);
                }
                keyUpState[key].value = virtualInput_.keyUpState[key];
            }
        }
        // Mouse arrays are copied by index into the three-slot caches.
        if (virtualInput_.mouseState != null)
        {
            for (int i = 0; i < virtualInput_.mouseState.Length; ++i)
            {
                mouseState[i] = virtualInput_.mouseState[i];
            }
        }
        if (virtualInput_.mouseDownState != null)
        {
            for (int i = 0; i < virtualInput_.mouseDownState.Length; ++i)
            {
                mouseDownState[i] = virtualInput_.mouseDownState[i];
            }
        }
        if (virtualInput_.mouseUpState != null)
        {
            for (int i = 0; i < virtualInput_.mouseUpState.Length; ++i)
            {
                mouseUpState[i] = virtualInput_.mouseUpState[i];
            }
        }
        // cheatString is set only on this path. Update resets it to empty at the start of every
        // frame. After loading, virtualInput_ is set to null so this input applies for a single
        // frame.
        cheatString = virtualInput_.cheatString;
        //-----加载完毕后清空数据
        virtualInput_ = null;
    }

    public static void ClearCheatString()
    {
        // Empties the value for the rest of the current frame. Update also empties it at the start
        // of each frame.
        cheatString = string.Empty;
    }
    //由在每个Update时获取输入，然后记录 和 上一帧输的差异性
    static void _RecordChangedInput()
    {
        // Runs before _UpdateFromInput copies Input, so the cached properties still hold last
        // frame's values to compare with. Each differing field is written into a fresh
        // VirtualInput, and a keyframe is recorded only if at least one field changed.
        VirtualInput newVirtualInput = new VirtualInput();
        bool hasAnyNewInput = false;

        //直接比较，谁有变化就更新谁。
        if (anyKey != Input.anyKey)
        {
            hasAnyNewInput = true;
            newVirtualInput.anyKey = Input.anyKey;
        }
        if (anyKeyDown != Input.anyKeyDown)
        {
            hasAnyNewInput = true;
            newVirtualInput.anyKeyDown = Input.anyKeyDown;
        }
        if (inputString != Input.inputString)
        {
            hasAnyNewInput = true;
            newVirtualInput.inputString = Input.inputString;
        }
        if (mousePosition != Input.mousePosition)
        {
            hasAnyNewInput = true;
            newVirtualInput.mousePosition = Input.mousePosition;
        }
        if (mousePresent != Input.mousePresent)
        {
            hasAnyNewInput = true;
            newVirtualInput.mousePresent = Input.mousePresent;
        }
        if (mouseScrollDelta != Input.mouseScrollDelta)
        {
            hasAnyNewInput = true;
            newVirtualInput.mouseScrollDelta = Input.mouseScrollDelta;
        }
        if (simulateMouseWithTouches != Input.simulateMouseWithTouches)
        {
            hasAnyNewInput = true;
            newVirtualInput.simulateMouseWithTouches = Input.simulateMouseWithTouches;
        }
        // A change in touch count stores the new count and a touch array of that size.
        if (touchCount != Input.touchCount)
        {
            hasAnyNewInput = true;
            newVirtualInput.virtualTouchCount = Input.touchCount;
        }
        if (touchCount != Input.touchCount)
        {
            hasAnyNewInput = true;
            newVirtualInput.virtualTouches = new VirtualTouch[Input.touchCount];
        }

        // For indexes that existed last frame, a change in phase or position counts as new input.
        // The finger id, phase and position of every current touch are written.
        for (int i = 0; i < Input.touchCount; ++i)
        {
            if (i < touchCount)
            {
                //原来有的值
                if (touches[i].phase != Input.touches[i].phase
                    || touches[i].position != Input.touches[i].position)
                {
                    hasAnyNewInput = true;
                }
            }
            newVirtualInput.virtualTouches[i].fingerId = Input.touches[i].fingerId;
            newVirtualInput.virtualTouches[i].phase = Input.touches[i].phase;
            newVirtualInput.virtualTouches[i].position = Input.touches[i].position;
        }

        // Only names already in the caches are compared. A name enters the cache the first time
        // game code calls GetAxis, GetButton, GetKey or a related method, so inputs never queried
        // are not recorded.
        foreach (string key in axisState.Keys)
        {
            if (axisState[key].value != Input.GetAxis(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetAxis(key, Input.GetAxis(key));
            }
        }
        foreach (string key in axisRawState.Keys)
        {
            if (axisRawState[key].value != Input.GetAxisRaw(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetAxisRaw(key, Input.GetAxisRaw(key));
            }
        }
        foreach (string key in buttonState.Keys)
        {
            if (buttonState[key].value != Input.GetButton(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetButtonState(key, Input.GetButton(key));
            }
        }
        foreach (string key in buttonDownState.Keys)
        {
            if (buttonDownState[key].value != Input.GetButtonDown(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetButtonDownState(key, Input.GetButtonDown(key));
            }
        }
        foreach (string key in buttonUpState.Keys)
        {
            if (buttonUpState[key].value != Input.GetButtonUp(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetButtonUpState(key, Input.GetButtonUp(key));
            }
        }
        foreach (KeyCode key in keyState.Keys)
        {
            if (keyState[key].value != Input.GetKey(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetKeyState(key, Input.GetKey(key));
            }
        }
        foreach (KeyCode key in keyDownState.Keys)
        {
            if (keyDownState[key].value != Input.GetKeyDown(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetKeyDownState(key, Input.GetKeyDown(key));
            }
        }
        foreach (KeyCode key in keyUpState.Keys)
        {
            if (keyUpState[key].value != Input.GetKeyUp(key))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetKeyUpState(key, Input.GetKeyUp(key));
            }
        }
        // Covers mouse buttons 0 to 2, matching the three-slot arrays.
        for (int i = 0; i < mouseState.Length; ++i)
        {
            if (mouseState[i] != Input.GetMouseButton(i))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetMouseState(i, Input.GetMouseButton(i));
            }
        }
        for (int i = 0; i < mouseDownState.Length; ++i)
        {
            if (mouseDownState[i] != Input.GetMouseButtonDown(i))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetMouseDownState(i, Input.GetMouseButtonDown(i));
            }
        }
        for (int i = 0; i < mouseUpState.Length; ++i)
        {
            if (mouseUpState[i] != Input.GetMouseButtonUp(i))
            {
                hasAnyNewInput = true;
                newVirtualInput.SetMouseUpState(i, Input.GetMouseButtonUp(i));
            }
        }

        //如果有 变化，则记录 进行的改动
        if (hasAnyNewInput)
        {
            // RecordInput normalises positions and stamps the keyframe with its offset from the
            // recording start.
            RecordInput(newVirtualInput);
        }
    }
    static void _UpdateFromInput()
    {
        // Must happen before the copies below overwrite the cached values the comparison needs.
        if (isRecordingInput)
        {
            //这个函数，就是数据记录的核心
            _RecordChangedInput();
        }

        acceleration = Input.acceleration;
        accelerationEventCount = Input.accelerationEventCount;
        // The buffer grows only when needed, and it is reused across frames.
        if (accelerationEventCount > accelerationEvents.Length)
            accelerationEvents = new AccelerationEvent[accelerationEventCount];
        for (int i = 0; i < accelerationEventCount; ++i)
        {
            accelerationEvents[i] = Input.accelerationEvents[i];
        }
        anyKey = Input.anyKey;
        anyKeyDown = Input.anyKeyDown;
        // These pass-through assignments read from Unity's Input and write straight back to it.
        backButtonLeavesApp = Input.backButtonLeavesApp;
        compass = Input.compass;
        compensateSensors = Input.compensateSensors;
        compositionCursorPos = Input.compositionCursorPos;
        compositionString = Input.compositionString;
        deviceOrientation = Input.deviceOrientation;
        gyro = Input.gyro;
        imeCompositionMode = Input.imeCompositionMode;
        imeIsSelected = Input.imeIsSelected;
        inputString = Input.inputString;
        mousePosition = Input.mousePosition;
        mousePresent = Input.mousePresent;
        mouseScrollDelta = Input.mouseScrollDelta;
        multiTouchEnabled = Input.multiTouchEnabled;
        simulateMouseWithTouches = Input.simulateMouseWithTouches;
        stylusTouchSupported = Input.stylusTouchSupported;
        touchCount = Input.touchCount;
        if (touchCount > touches.Length)
            touches = new Touch[touchCount];
        for (int i = 0; i < touchCount; ++i)
        {
            touches[i] = Input.touches[i];
        }
        touchPressureSupported = Input.touchPressureSupported;
        touchSupported = Input.touchSupported;

        // Only names already cached are refreshed. Values are mutated inside each Wrapper, so the
        // dictionaries are not modified while their keys are enumerated.
        foreach (string key in axisState.Keys)
        {
            axisState[key].value = (Input.GetAxis(key));
        }
        foreach (string key in axisRawState.Keys)
        {
            axisRawState[key].value = (Input.GetAxisRaw(key));
        }
        foreach (string key in buttonState.Keys)
        {
            buttonState[key].value = Input.GetButton(key);
        }
        foreach (string key in buttonDownState.Keys)
        {
            buttonDownState[key].value  = Input.GetButtonDown(key);
        }
        foreach (string key in buttonUpState.Keys)
        {
            buttonUpState[key].value  = Input.GetButtonUp(key);
        }
        foreach (KeyCode key in keyState.Keys)
        {
            keyState[key].value  = Input.GetKey(key);
        }
        foreach (KeyCode key in keyDownState.Keys)
        {
            keyDownState[key].value  = Input.GetKeyDown(key);
        }
        foreach (KeyCode key in keyUpState.Keys)
        {
            keyUpState[key].value  = Input.GetKeyUp(key);
        }
        for (int i = 0; i < mouseState.Length; ++i)
        {
            mouseState[i] = Input.GetMouseButton(i);
        }
        for (int i = 0; i < mouseDownState.Length; ++i)
        {
            mouseDownState[i] = Input.GetMouseButtonDown(i);
        }
        for (int i = 0; i < mouseUpState.Length; ++i)
        {
            mouseUpState[i] = Input.GetMouseButtonUp(i);
        }
    }

    /// <summary>
    /// Returns the live cache itself, so any change a caller makes affects every reader and the
    /// next recording comparison.
    /// </summary>
    public static Dictionary<KeyCode, Wrapper<bool>> GetKeyDownState()
    {
        return keyDownState;
    }
    public static AccelerationEvent GetAccelerationEvent( int index)
    {
        return accelerationEvents[index];
    }
    /// <summary>
    /// The first request for a name reads Unity's Input directly, even in virtual mode, and caches
    /// the result. Later calls return the cached value, which Update refreshes each frame from live
    /// or virtual input.
    /// </summary>
    public static float GetAxis( string axisName )
    {
        if( !axisState.ContainsKey(axisName) )
        {
            axisState[axisName] = new Wrapper<float>(Input.GetAxis(axisName));
        }
        return axisState[axisName].value;
    }
    public static float GetAxisRaw(string axisName)
    {
        if (!axisRawState.ContainsKey(axisName))
        {
            axisRawState[axisName] = new Wrapper<float>(Input.GetAxisRaw(axisName));
        }
        return axisRawState[axisName].value;
    }
    public static bool GetButton(string buttonName)
    {
        if (!buttonState.ContainsKey(buttonName))
        {
            buttonState[buttonName] = new Wrapper<bool>(Input.GetButton(buttonName));
        }
        return buttonState[buttonName].value;
    }
    public static bool GetButtonDown(string buttonName)
    {
        if (!buttonDownState.ContainsKey(buttonName))
        {
            buttonDownState[buttonName] = new Wrapper<bool>(Input.GetButtonDown(buttonName));
        }
        return buttonDownState[buttonName].value;
    }
    public static bool GetButtonUp(string buttonName)
    {
        if (!buttonUpState.ContainsKey(buttonName))
        {
            buttonUpState[buttonName] = new Wrapper<bool>(Input.GetButtonUp(buttonName));
        }
        return buttonUpState[buttonName].value;
    }
    public static string[] GetJoystickNames()
    {
        return Input.GetJoystickNames();
    }
    public static bool GetKey(KeyCode key)
    {
        if (!keyState.ContainsKey(key))
        {
            keyState[key] = new Wrapper<bool>(Input.GetKey(key));
        }
        return keyState[key].value;
    }
    public static bool GetKeyDown(KeyCode key)
    {
        if (!keyDownState.ContainsKey(key))
        {
            keyDownState[key] = new Wrapper<bool>(Input.GetKeyDown(key));
        }
        return keyDownState[key].value;
    }
    public static bool GetKeyUp(KeyCode key)
    {
        if (!keyUpState.ContainsKey(key))
        {
            keyUpState[key] = new Wrapper<bool>(Input.GetKeyUp(key));
        }
        return keyUpState[key].value;
    }

    /// <summary>
    /// button must be 0, 1 or 2. Any other index throws IndexOutOfRangeException on the three-slot
    /// array.
    /// </summary>
    public static bool GetMouseButton(int button)
    {
        return mouseState[button];
    }
    public static bool GetMouseButtonDown(int button)
    {
        return mouseDownState[button];
    }
    public static bool GetMouseButtonUp( int button )
    {
        return mouseUpState[button];
    }
    /// <summary>
    /// index should be below touchCount. Entries beyond it hold data from earlier frames.
    /// </summary>
    public static Touch GetTouch( int index )
    {
        return touches[index];
    }
    public static VirtualTouch GetVirtualTouch( int index )
    {
        return virtualTouches[index];
    }
    /// <summary>
    /// Only Unity's axes are reset. The cached axis values change at the next Update.
    /// </summary>
    public static void ResetInputAxes()
    {
        Input.ResetInputAxes();
    }
    #region BEHAVIOR
    /// <summary>
    /// The caches hold Wrapper objects so Update can change a value without reassigning dictionary
    /// entries while looping over Keys.
    /// </summary>
    public static Dictionary<string, Wrapper<float>> axisState = new Dictionary<string, Wrapper<float>>();
    public static Dictionary<string, Wrapper<float>> axisRawState = new Dictionary<string, Wrapper<float>>();

    public static Dictionary<string, Wrapper<bool>> buttonState = new Dictionary<string, Wrapper<bool>>();
    public static Dictionary<string, Wrapper<bool>> buttonDownState = new Dictionary<string, Wrapper<bool>>();
    public static Dictionary<string, Wrapper<bool>> buttonUpState = new Dictionary<string, Wrapper<bool>>();

    //-----------
    public static Dictionary<KeyCode, Wrapper<bool>> keyState = new Dictionary<KeyCode, Wrapper<bool>>();
    public static Dictionary<KeyCode, Wrapper<bool>> keyDownState = new Dictionary<KeyCode, Wrapper<bool>>();
    public static Dictionary<KeyCode, Wrapper<bool>> keyUpState = new Dictionary<KeyCode, Wrapper<bool>>();

    //-----------
    public static bool[] mouseState = new bool[3];
    /// <summary>
    /// Three slots, for mouse buttons 0 to 2.
    /// </summary>
    public static bool[] mouseDownState = new bool[3];
    public static bool[] mouseUpState = new bool[3];
    #endregion

    /// <summary>
    /// The version tag EncodeRecordInputs writes first. DecodeRecordInputs compares it to choose a
    /// decoder.
    /// </summary>
    public static string VERSION_001 = "InputInterface001";
    public static string CUR_VERSION = VERSION_001;
}
