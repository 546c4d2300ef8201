/*
 * Plays an experiment's ordered media list and records gaze samples against it. Each scene is
 * drawn on one of three rotating boards per scene and media kind. The next item is prepared on a
 * waiting board parked off camera while the current one plays. renderManager moves the waiting
 * board into the playing slot, adds the item's time to mediaTimeSpan and pre-renders the following
 * item; when that item is ready (at once for images, through VideoPrepareWatcher for videos),
 * playAfterReady starts playback. A per-frame Rx subscription adds played time to
 * mediaPlayDuration and, once it reaches mediaTimeSpan, renders the next scene (after optional
 * calibration and a camera tracking change) or ends the experiment. View-status changes set
 * saveStatus, which decides whether gaze points are stored, flushed up to the total media time, or
 * dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ExperimentSceneScripts.Utils;
using PublicScripts.Store;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Debug = UnityEngine.Debug;
using PublicScripts.Model;

namespace ExperimentSceneScripts.ViewModel
{
    public class DataPlayViewModel : PublicScripts.ViewModel
    {
        // 각 보드를 변수로 등록하고, Board를 할당시킬 때 해당하는 변수에 할당시킨다.
        // ex) fixed image board를 만들 때, fixedImageBoard1 or fixedImageBoard2에 board를 할당시킨다.
        private int fixedImageBoardCount = 0;
        /// <summary>
        /// Like fixedImageBoardCount, these counters only grow. The matching getWillPrepared method
        /// takes each value modulo 3 to pick the next of three boards for that kind.
        /// </summary>
        private int fixedVideoBoardCount = 0;
        private int sphereImageBoardCount = 0;
        private int sphereVideoBoardCount = 0;
        private int vrImageBoardCount = 0;
        private int vrVideoBoardCount = 0;
        /// <summary>
        /// Three boards per scene and media kind, assigned on the component. They are handed out in
        /// rotation, so consecutive items of the same kind land on different boards.
        /// </summary>
        public GameObject fixedImageBoard1;
        public GameObject fixedImageBoard2;
        public GameObject fixedImageBoard3;
        public GameObject fixedVideoBoard1;
        public GameObject fixedVideoBoard2;
        public GameObject fixedVideoBoard3;
        public GameObject sphereImageBoard1;
        public GameObject sphereImageBoard2;
        public GameObject sphereImageBoard3;
        public GameObject sphereVideoBoard1;
        public GameObject sphereVideoBoard2;
        public GameObject sphereVideoBoard3;
        public GameObject vrImageBoard1;
        public GameObject vrImageBoard2;
        public GameObject vrImageBoard3;
        public GameObject vrVideoBoard1;
        public GameObject vrVideoBoard2;
        public GameObject vrVideoBoard3;
        /// <summary>
        /// Subtracted from every gaze time in calculateGazeTime. It is 0 and is not reassigned in
        /// this class, so gaze time is currently frame time minus startTime.
        /// </summary>
        private double fixedHardwareLatency = 0;
        // Callback calls in preRenderManager function
        private RenderDelegate.AfterReadyCallback afterReadyStartCallback;
        private RenderDelegate.AfterReadyCallback afterReadyPauseCallback;
        private RenderDelegate.PreRenderCallback preRenderCallback;
        private RenderDelegate.RenderCallback renderCallback;
        // Check nextScene rendering before run nextScene
        private bool isNextMediaRendering = false;
        // Check isWaitingVideo, isPlayingVideo before set playing board and waiting board
        private MediaType waitingMediaType;
        /// <summary>
        /// Type of the scene on the playing board. playAfterReady copies it from waitingMediaType.
        /// Pause, resume and accumulateMediaTimeSpan use it to choose between the stopwatch and the
        /// video clock.
        /// </summary>
        private MediaType playingMediaType;
        // Store current video played time before pause
        private float beforeMediaPlayDuration = 0;
        /// <summary>
        /// The pair holds the previous and the latest clock reading of the current scene. Each
        /// frame, accumulateMediaTimeSpan adds their difference to mediaPlayDuration.
        /// </summary>
        private float currMediaPlayDuration = 0;
        // For get UV coordinate
        private UVCalculator uvCalculator;
        /// <summary>
        /// Chosen in setEyeDependentClass from the eye type reported by EyeDataStore. It receives
        /// saved gaze points and the final flush.
        /// </summary>
        private DataSaveViewModel dataSaveViewModel;
        // For research dashboard
        private CameraPrefab cameraPrefab;
        /// <summary>
        /// Found in Awake. endExperiment asks it to send the collected experiment data.
        /// </summary>
        private DataSendViewModel dataSendViewModel;
        // Control variables
        public Stopwatch timer = new Stopwatch();
        /// <summary>
        /// Total played time across all scenes so far, on the same scale as the media time values.
        /// Playback moves to the next scene once this reaches mediaTimeSpan, and setStartTime
        /// subtracts it so gaze times continue from the current playback position.
        /// </summary>
        private float mediaPlayDuration
        {
            get;
            set;
        }
        /// <summary>
        /// When it is non-zero at a pause, it replaces mediaPlayDuration and, for video, becomes
        /// the seek position. experimentPause sets it back to 0 afterwards.
        /// </summary>
        private float recoverTime
        {
            get;
            set;
        }
        /// <summary>
        /// Milliseconds since the Unix epoch at which playback time zero lies. A value of 0 means
        /// it is unset, so the next play sets it again.
        /// </summary>
        private double startTime = 0;
        public VideoPrepareWatcher videoPrepareWatcher;
        /// <summary>
        /// Running sum of the time of every scene rendered so far, which is the end time of the
        /// scene on the playing board. For example, after rendering scenes of 5000 and 8000 it is
        /// 13000.
        /// </summary>
        private float mediaTimeSpan = 0;
        private float playbackSpeed = 1.0f;
        /// <summary>
        /// Local position used to park waiting boards and closed fixed boards out of view.
        /// </summary>
        private readonly Vector3 OUTSIDE_OF_CAMERA = new Vector3(0, 0, -10000);
        private Queue<Vector2> foundFailStore = new Queue<Vector2>();
        /// <summary>
        /// Sequence number written into each saved gaze point. It is incremented only after a point
        /// is actually saved.
        /// </summary>
        private int gazePointSeq = 1;
        #region Initialize function
        /// <summary>
        /// Initialize media board
        /// </summary>
        public void initializeMediaBoard()
        {
            mediaPlayDuration = 0;
            mediaTimeSpan = 0;
            startTime = 0;
            // Index 0 is the item prepared below, which firstChainRender later renders.
            Singleton<MediaSeqStore>.Instance.setMediaSeq(0);

            gazePointSeq = 0;
            beforeMediaPlayDuration = 0;
            currMediaPlayDuration = 0;
            this.playbackSpeed = 1.0f;
            // Stopped and zeroed so the first image scene's stopwatch counts from 0 when
            // restartTimer runs in playAfterReady.
            timer.Stop();
            timer.Reset();
            // Prepares the first item on a waiting board with no callbacks, so nothing plays yet.
            // firstChainRender later promotes that board and starts it.
            this.preRenderManager(0);
        }

        /// <summary>
        /// The counter is incremented before the modulo, so successive calls return board 2, 3, 1,
        /// 2 and so on (count 1 gives board 2, 2 gives 3, 3 gives 1). The five methods below follow
        /// the same rotation for their own kind.
        /// </summary>
        private GameObject getWillPreparedFixedImageBoard()
        {
            this.fixedImageBoardCount++;
            if (this.fixedImageBoardCount % 3 == 0)
                return this.fixedImageBoard1;
            return this.fixedImageBoardCount % 3 == 1 ? this.fixedImageBoard2 : this.fixedImageBoard3;
        }

        private GameObject getWillPreparedFixedVideoBoard()
        {
            this.fixedVideoBoardCount++;
            if (this.fixedVideoBoardCount % 3 == 0)
                return this.fixedVideoBoard1;
            return this.fixedVideoBoardCount % 3 == 1 ? this.fixedVideoBoard2 : this.fixedVideoBoard3;
        }

        private GameObject getWillPreparedSphereImageBoard()
        {
            this.sphereImageBoardCount++;
            if (this.sphereImageBoardCount % 3 == 0)
                return this.sphereImageBoard1;
            return this.sphereImageBoardCount % 3 == 1 ? this.sphereImageBoard2 : this.sphereImageBoard3;
        }

        private GameObject getWillPreparedSphereVideoBoard()
        {
            this.sphereVideoBoardCount++;
            if (this.sphereVideoBoardCount % 3 == 0)
                return this.sphereVideoBoard1;
            return this.sphereVideoBoardCount % 3 == 1 ? this.sphereVideoBoard2 : this.sphereVideoBoard3;
        }

        private GameObject getWillPreparedVrImageBoard()
        {
            this.vrImageBoardCount++;
            if (this.vrImageBoardCount % 3 == 0)
                return this.vrImageBoard1;
            return this.vrImageBoardCount % 3 == 1 ? this.vrImageBoard2 : this.vrImageBoard3;
        }

        private GameObject getWillPreparedVrVideoBoard()
        {
            this.vrVideoBoardCount++;
            if (this.vrVideoBoardCount % 3 == 0)
                return this.vrVideoBoard1;
            return this.vrVideoBoardCount % 3 == 1 ? this.vrVideoBoard2 : this.vrVideoBoard3;
        }

        /// <summary>
        /// Moves the prepared waiting board into the playing slot and empties the waiting slot so
        /// the next prepare can fill it. It then brings the board from off camera to z = zValue and
        /// records its media type in waitingMediaType, which playAfterReady copies into
        /// playingMediaType.
        /// </summary>
        private void waitingBoardToPlayingBoard(float zValue, string mediaType)
        {
            Singleton<RenderBoardStore>.Instance.setWaitingBoardToPlayingBoard();
            Singleton<RenderBoardStore>.Instance.setWaitingBoard(null);
            Singleton<RenderBoardStore>.Instance.setPlayingBoardLocalPosition(new Vector3(0, 0, zValue));
            this.setWaitingMediaType(mediaType);
        }
        #endregion
        #region Render after Ready function
        /// <summary>
        /// Binds the delegate fields used by the render chain. This must run before
        /// firstChainRender or renderNextScene, which pass afterReadyStartCallback and the
        /// preRenderCallback field along.
        /// </summary>
        private void StartInitCallbacks()
        {
            this.afterReadyStartCallback = this.playAfterReady;
            this.afterReadyPauseCallback = this.pauseAfterReady;
            this.preRenderCallback = this.preRenderManager;
            this.renderCallback = this.renderManager;
        }
        public void playAfterReady()
        {
            SentryManager.AddClassName(name).AddMethodName("playAfterReady")
                .AddMessage("Start mediaPlayDuration:" + mediaPlayDuration)
                .AddBreadcrumb();

            if (!Singleton<ViewStatusStore>.Instance.getStatus().Equals(ViewStatus.Play))
            {
                Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.Play);
            }
            // waitingBoardToPlayingBoard set waitingMediaType to the type of the scene it just
            // promoted. This copy is therefore the type of the scene now playing, not of the item
            // being pre-rendered.
            this.playingMediaType = this.waitingMediaType;

            if (this.playingMediaType.Equals(MediaType.image))
            {
                // Image scenes are timed by the stopwatch from zero, with both readings at 0.
                this.restartTimer();
                this.beforeMediaPlayDuration = 0;
                this.currMediaPlayDuration = 0;
            }
            else if (this.playingMediaType.Equals(MediaType.video))
            {
                this.mainThreadNotify("SET_VIDEO_TIME", Singleton<RenderBoardStore>.Instance.getPlayingBoard(),
                    0.0f);
                // Played part of the current scene: its own time minus the time still left before
                // mediaTimeSpan. For example, an 8000 scene with mediaTimeSpan 13000 and
                // mediaPlayDuration 5000 gives 8000 - 8000 = 0; with mediaPlayDuration 7000 it
                // gives 2000. The value is clamped at 0 when more time remains than the scene
                // lasts.
                this.beforeMediaPlayDuration =
                    Mathf.Max(0, MediaDataUtil.getMedia(Singleton<MediaSeqStore>.Instance.getMediaSeq()).time -
                                 (this.mediaTimeSpan - this.mediaPlayDuration));
                // Both readings start at the same value, so accumulateMediaTimeSpan measures its
                // first delta from here.
                this.currMediaPlayDuration =
                    Mathf.Max(0, MediaDataUtil.getMedia(Singleton<MediaSeqStore>.Instance.getMediaSeq()).time -
                                 (this.mediaTimeSpan - this.mediaPlayDuration));

                this.mainThreadNotify("SET_VIDEO_PLAY", Singleton<RenderBoardStore>.Instance.getPlayingBoard());
            }

            // This only takes effect if startTime was cleared by a pause or by initialization; see
            // setStartTime.
            this.setStartTime();

            this.mainThreadNotify("SET_PLAY_PAUSE_BTN_RESEARCHER", "Play");
        }

        public void pauseAfterReady()
        {
            SentryManager.AddClassName(name).AddMethodName("pauseAfterReady")
                .AddMessage("Start mediaPlayDuration:" + mediaPlayDuration)
                .AddBreadcrumb();

            // The playing slot can be null, because renderNextScene empties it between scenes.
            if (Singleton<RenderBoardStore>.Instance.getPlayingBoard() != null)
            {
                Singleton<RenderBoardStore>.Instance.setActivePlayingBoard(false);
            }


            if (this.playingMediaType.Equals(MediaType.image))
            {
                this.timer.Stop();
            }
            else if (playingMediaType.Equals(MediaType.video) &&
                     Singleton<RenderBoardStore>.Instance.getPlayingBoard() != null)
            {
                // Uses the same played-part formula as playAfterReady. The video is set to that
                // position and then paused.
                var playedtime =
                    Mathf.Max(0, MediaDataUtil.getMedia(Singleton<MediaSeqStore>.Instance.getMediaSeq()).time -
                                 (this.mediaTimeSpan - this.mediaPlayDuration));
                this.mainThreadNotify("SET_VIDEO_TIME", Singleton<RenderBoardStore>.Instance.getPlayingBoard(),
                    playedtime);

                this.mainThreadNotify("SET_VIDEO_PAUSE", Singleton<RenderBoardStore>.Instance.getPlayingBoard());
            }
        }

        /// <summary>
        /// 매번 씬이 렌더링 될 때 호출하는 함수
        /// 렌더링 된 씬의 인덱스에 대한 씬을 준비시킨다는 의미
        /// 즉, 읽고 판단하는 것이 아니라, 
        /// 바로 렌더할 수 있도록 모든 조건을 판단하고 있다가 준비시키는 것
        /// </summary>
        /// <param name="currentMediaCount">현재씬 or 이미 렌더한 씬</param>
        private void preRenderManager(int currentMediaCount, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("preRenderManager")
                .AddMessage("Start currentMediaCount:" + currentMediaCount)
                .AddBreadcrumb();
            // Past the end of the list there is nothing to prepare. The waiting slot is emptied
            // and afterReadyCallback still runs, so the last scene starts playing. For example,
            // with 3 items, rendering index 2 pre-renders index 3, which lands here.
            if (CompareWithMediaCountToAvoidOverRendering(currentMediaCount))
            {
                Singleton<RenderBoardStore>.Instance.setWaitingBoard(null);
                if(afterReadyCallback != null)
                {
                    afterReadyCallback();
                }
                return;
            }
            //현재 준비시켜야할 media 시퀀스

            var nextSceneType = MediaDataUtil.getMedia(currentMediaCount).sceneType;
            // Dispatch is by string: scene type fixed, sphere or vr, and media type matching a
            // MediaType enum name. Any other pair prepares nothing and calls no callback, so the
            // chain stops there.
            var nextMediaType = MediaDataUtil.getMedia(currentMediaCount).mediaType;

            //기존의 renderManager가 수행하던 아이템들을 수행
            if (nextSceneType == "fixed")
            {
                if (nextMediaType == MediaType.image.ToString())
                {
                    prepareFixedImage(currentMediaCount, afterReadyCallback, renderCallback, preRenderCallback);
                }
                else if (nextMediaType == MediaType.video.ToString())
                {
                    prepareFixedVideo(currentMediaCount, afterReadyCallback, renderCallback, preRenderCallback);
                }
            }
            else if (nextSceneType == "sphere")
            {
                if (nextMediaType == MediaType.image.ToString())
                {
                    prepareSphereImage(currentMediaCount, afterReadyCallback, renderCallback, preRenderCallback);
                }
                else if (nextMediaType == MediaType.video.ToString())
                {
                    prepareSphereVideo(currentMediaCount, afterReadyCallback, renderCallback, preRenderCallback);
                }
            }
            else if (nextSceneType == "vr")
            {
                if (nextMediaType == MediaType.image.ToString())
                {
                    prepareVrImage(currentMediaCount, afterReadyCallback, renderCallback, preRenderCallback);
                }
                else if (nextMediaType == MediaType.video.ToString())
                {
                    prepareVrVideo(currentMediaCount, afterReadyCallback, renderCallback, preRenderCallback);
                }
            }
        }

        public void renderManager(int currMediaSeq, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("renderManager")
                .AddMessage("Start count:" + currMediaSeq)
                .AddBreadcrumb();

            // Extends the end time of the rendered scenes by this item's time.
            // isNextMediaRenderNeed compares mediaPlayDuration against this sum.
            this.mediaTimeSpan += MediaDataUtil.getMedia(currMediaSeq).time;

            string sceneType = MediaDataUtil.getMedia(currMediaSeq).sceneType;
            string mediaType = MediaDataUtil.getMedia(currMediaSeq).mediaType;
            SentryManager.AddClassName(name).AddMethodName("render " + sceneType + " " + mediaType)
                .AddMessage("Start count:" + currMediaSeq)
                .AddBreadcrumb();

            // VR boards are placed at local z = 11; fixed and sphere boards at 0.
            var newZPos = sceneType.Equals("vr") ? 11 : 0;
            this.waitingBoardToPlayingBoard(newZPos, mediaType);

            // Pre-renders the following item. That item's preparation then runs
            // afterReadyCallback, which starts this one.
            this.renderAsCallback(currMediaSeq, afterReadyCallback, preRenderCallback);
        }
        /// <summary>
        /// Passes null render and pre-render callbacks down, so the chain prepares exactly one item
        /// ahead and stops. The next scene switch comes from the per-frame check, not from this
        /// call. Without a pre-render callback, the ready callback runs at once.
        /// </summary>
        private void renderAsCallback(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            if (preRenderCallback != null)
            {
                preRenderCallback(count + 1, afterReadyCallback, null, null);
            }
            else
            {
                if(afterReadyCallback != null)
                {
                    afterReadyCallback();
                }
            }
        }

        /// <summary>
        /// True when the index is past the last item, for example 3 with a 3-item list.
        /// </summary>
        private bool CompareWithMediaCountToAvoidOverRendering(int currentMediaCount)
        {
            return currentMediaCount >= MediaDataUtil.getMediaListCount();
        }
        #endregion
        #region Save&Send Data

        /// <summary>
        /// Gate for gaze saving, set by the view-status subscriptions, endExperiment and the end of
        /// a flush. Save stores points inside the rendered scenes, Flush stores them until the
        /// total media time is passed, and Stop drops them.
        /// </summary>
        public DataSaveStatus saveStatus { get; set; }
        #endregion

        #region MonoBehaviour function
        private void Awake()
        {
            // Looks up the helper components in Awake so they are available before Start code
            // runs.
            this.AwakeDeclareMonoBehavior();
        }

        private void Start()
        {
            // Callbacks and the VideoPrepareWatcher are created here. They must exist before any
            // prepare or render call passes or uses them.
            this.setEyeDependentClass();
            this.StartInitCallbacks();
            this.StartVideoPrepareWatcher();
            this.addRxEventForViewStatus();
            // Gaze points are dropped until the status first becomes Play.
            this.saveStatus = DataSaveStatus.Stop;
            this.initDataPlayOnRx();
        }

        private void Update()
        {
        }

        /// <summary>
        /// Initialize data play rx events
        /// </summary>
        private void initDataPlayOnRx()
        {
            //재생중이고, 렌더링이 아닐 때 Update
            this.UpdateAsObservable()
                .Where(_ => Singleton<ViewStatusStore>.Instance.isPlay())
                .Where(_ => !isNextMediaRendering)
                .Subscribe(_ =>
                {
                    //미디어의 구간합 계산
                    accumulateMediaTimeSpan();

                    //다음 미디어를 렌더해야하는 경우
                    if (isNextMediaRenderNeed() &&
                        Singleton<ViewStatusStore>.Instance.isStatusNotCalibration())
                    {
                        isNextMediaRendering = true; //렌더링중인 미디어가 있으며, 2개 이상 렌더하는 것을 막는다
                        // The store still holds the current scene's index here; renderNextScene
                        // writes the new one.
                        var nextMediaSeq = Singleton<MediaSeqStore>.Instance.getMediaSeq() + 1;
                        //다음 시퀀스가 존재하는 경우
                        if (nextMediaSeq < MediaDataUtil.getMediaListCount())
                        {
                            // Read before the coroutine starts, so renderNextScene knows whether
                            // to pause for calibration first.
                            var useCalibration = MediaDataUtil.getMedia(nextMediaSeq).useCalibration;
                            /* 실험을 종료 시키지 않고, 
                             * 어차피 렌더가 다 끝난 상태라서 
                             * 다음 인덱스를 렌더 시킨다.
                             */
                            StartCoroutine(this.renderNextScene(nextMediaSeq, useCalibration));
                        }
                        else //실험 종료
                        {
                            // No scene follows, so the experiment ends. The status changes to
                            // EndExperiment, and this subscription's Play filter stops passing.
                            this.endExperiment();
                        }
                    }
                }).AddTo(this.gameObject);
        }

        private void endExperiment()
        {
            SentryManager.AddClassName(name).AddMethodName("endExperiment")
                .AddMessage("Start")
                .AddBreadcrumb();
            //데이터 저장 및 전송
            this.pauseAfterReady();
            // Flush keeps saving gaze points until their time passes the total media time. The
            // EndExperiment subscription sets the same value.
            this.saveStatus = DataSaveStatus.Flush;
            Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.EndExperiment);
            this.timer.Stop();
            // The sequence is reset to 0 after the run ends.
            Singleton<MediaSeqStore>.Instance.setMediaSeq(0);

            this.mainThreadNotify("SET_CANVAS_DATA_PLAY", false);
            this.mainThreadNotify("SET_CANVAS_DATA_SEND", true);
            this.mainThreadNotify("SET_PLAY_PAUSE_BTN_RESEARCHER", "N/A");
            this.dataSendViewModel.sendExperimentDataToWeb();
        }
        #endregion

        #region SharedViewModel

        /// <summary>
        /// Start Eye Tracking before play media
        /// </summary>
        public void checkUseCalibration()
        {
            // Only the first item's flag is checked here. Later items are checked in the per-frame
            // loop before renderNextScene.
            var useCalibration = MediaDataUtil.getMedia(0).useCalibration;
            var renderListener = new Subject<Unit>();

            // The waiting coroutine is started first. firstChainRender runs once the listener
            // fires, either right away or after calibration ends.
            MainThreadDispatcher.StartCoroutine(this.waitRenderListener(renderListener));
            if (useCalibration)
            {
                this.experimentPause();
                MainThreadDispatcher.StartCoroutine(this.playCalibration(renderListener));
            }
            else
            {
                renderListener.OnNext(Unit.Default);
            }
        }

        IEnumerator waitRenderListener(Subject<Unit> renderListener)
        {
            // FirstOrDefault completes after one signal, and the connected Replay keeps that
            // signal. The coroutine therefore finishes even if the signal was sent before it began
            // waiting.
            var renderListenerReplay = renderListener.FirstOrDefault().Replay();
            renderListenerReplay.Connect();
            yield return renderListenerReplay.StartAsCoroutine();
            this.firstChainRender();
        }

        private void firstChainRender()
        {
            var cameraRemoveListener = new Subject<Unit>();
            MainThreadDispatcher.StartCoroutine(this.waitCameraRemoveAndRender(0, cameraRemoveListener));
            // Fixed scenes request no tracking; sphere and vr scenes do. cameraRemoveListener is
            // handed to setIsTracked, and rendering item 0 waits until that subject emits.
            var track = !(MediaDataUtil.getMedia(0).sceneType.Equals("fixed"));
            this.cameraPrefab.setIsTracked(track, cameraRemoveListener);
        }

        /* 실험을 일시정지 시킨다. */

        public void experimentPause(string reason = null)
        {
            // Only the log uses the default text; setPause receives the original reason, which may
            // be null.
            var currentReason = (reason != null) ? reason : "pause";
            SentryManager.AddClassName(name).AddMethodName("experimentPause")
                .AddMessage("reason:" + currentReason)
                .AddBreadcrumb();
            Singleton<ViewStatusStore>.Instance.setPause(reason);

            this.mainThreadNotify("SET_PLAY_PAUSE_BTN_RESEARCHER", "Pause");

            // A non-zero recoverTime sets the played duration to that value before the pause takes
            // effect.
            if (!this.recoverTime.Equals(0))
            {
                this.mediaPlayDuration = this.recoverTime;
            }

            if (this.playingMediaType.Equals(MediaType.image))
            {
                this.timer.Stop();
            }
            else if (this.playingMediaType.Equals(MediaType.video) &&
                     Singleton<RenderBoardStore>.Instance.getPlayingBoard() != null)
            {
                // Video scenes pause the player. With a recoverTime, the player is also sought
                // there and both clock readings take that value, so the next deltas start from it.
                this.mainThreadNotify("SET_VIDEO_PAUSE", Singleton<RenderBoardStore>.Instance.getPlayingBoard());

                if (!recoverTime.Equals(0))
                {
                    Debug.Log("이거뜨면 확인바람");
                    this.mainThreadNotify("SET_VIDEO_TIME", Singleton<RenderBoardStore>.Instance.getPlayingBoard(),
                        this.recoverTime);
                    this.beforeMediaPlayDuration = recoverTime;
                    this.currMediaPlayDuration = recoverTime;
                }
            }

            this.recoverTime = 0;
            // Cleared so that the play or resume after the pause bases gaze time on the played
            // duration again.
            this.startTime = 0;
        }

        private void setStartTime()
        {
            // The start time is set while it is within 1 of zero: at the first play, and at the play
            // or resume after a pause, so gaze time counts played time only.
            if (Math.Abs(this.startTime) > 1) return;
            DateTime origin = new DateTime(1970, 1, 1);
            TimeSpan diff = DateTime.UtcNow - origin;
            // Example: with now = 1,000,000 ms since the epoch and mediaPlayDuration = 3500,
            // startTime becomes 996,500. A gaze sample stamped 1,000,200 then maps to gaze time
            // 3700.
            this.startTime = Math.Ceiling(diff.TotalMilliseconds - this.mediaPlayDuration);
            SentryManager.AddClassName(name).AddMethodName("setStartTime")
                .AddMessage("startTime:" + this.startTime)
                .AddBreadcrumb();
        }

        public void experimentPlayFromTime()
        {
            SentryManager.AddClassName(name).AddMethodName("experimentPlayFromTime")
                .AddMessage("Start mediaPlayDuration:" + mediaPlayDuration)
                .AddBreadcrumb();
            this.mainThreadNotify("SET_PLAY_PAUSE_BTN_RESEARCHER", "Play");

            // Image scenes restart their stopwatch with both readings at 0. The deltas then
            // continue from 0, so mediaPlayDuration grows only by time played after the resume.
            if (this.playingMediaType.Equals(MediaType.image))
            {
                this.timer.Stop();
                this.timer.Reset();
                this.beforeMediaPlayDuration = 0;
                this.currMediaPlayDuration = 0;
                this.timer.Start();
            }
            else if (this.playingMediaType.Equals(MediaType.video))
            {
                this.mainThreadNotify("SET_VIDEO_PLAY", Singleton<RenderBoardStore>.Instance.getPlayingBoard());
            }

            this.setStartTime();
            // Setting Play also switches saveStatus to Save through the status subscription.
            Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.Play);
        }


        IEnumerator playCalibration(Subject<Unit> renderListener)
        {
            // If calibration could not start because one is already running, the listener fires at
            // once. Otherwise it fires after the status leaves calibration, polled every 0.5 s.
            if (this.startCalibration(CalibrationStartType.UseCalibration))
            {
                while (Singleton<ViewStatusStore>.Instance.isCalibration())
                {
                    yield return new WaitForSeconds(0.5f);
                }

                renderListener.OnNext(Unit.Default);
            }
            else
            {
                renderListener.OnNext(Unit.Default);
            }
        }

        /// <summary>
        /// Get current media seq
        /// </summary>
        /// <returns></returns>
        public int currMediaSeq()
        {
            // Clamped to the last index; for example, a store value of 4 with 4 items returns 3.
            return Mathf.Min(Singleton<MediaSeqStore>.Instance.getMediaSeq(),
                MediaDataUtil.getMediaListCount() - 1);
        }

        /// <summary>
        /// Get next media seq
        /// </summary>
        /// <returns></returns>
        public int nextMediaSeq()
        {
            // Clamped the same way, so on the last item it returns that item's own index.
            return Mathf.Min(Singleton<MediaSeqStore>.Instance.getMediaSeq() + 1,
                MediaDataUtil.getMediaListCount() - 1);
        }

        /// <summary>
        /// Get previous media seq
        /// </summary>
        /// <returns></returns>
        public int previousMediaSeq()
        {
            // Never goes below 0; on the first item it returns 0.
            return Mathf.Max(Singleton<MediaSeqStore>.Instance.getMediaSeq() - 1, 0);
        }
        #endregion

        #region Private Fucntions

        private void AwakeDeclareMonoBehavior()
        {
            this.uvCalculator = this.findGameObject<UVCalculator>();
            this.cameraPrefab = this.findGameObject<CameraPrefab>();
            this.dataSendViewModel = this.findGameObject<DataSendViewModel>();
        }

        private void setEyeDependentClass()
        {
            // Whichever eye-type observable emits last decides which save view model receives gaze
            // data.
            Singleton<EyeDataStore>.Instance.IsEyeTypeOneEyeObservable()
                .Subscribe(_ =>
                {
                    this.dataSaveViewModel = this.findGameObject<OneEyeDataSaveViewModel>();
                }).AddTo(this.gameObject);

            Singleton<EyeDataStore>.Instance.IsEyeTypeTwoEyesObservable()
                .Subscribe(_ =>
                {
                    this.dataSaveViewModel = this.findGameObject<TwoEyesDataSaveViewModel>();
                }).AddTo(this.gameObject);
        }
        /* Main thread에서 처리할 필요 없을 것으로 판단됨 */
        public void saveTwoEyesGazeInput(Vector2 leftGaze, Vector2 rightGaze, GazeInput info)
        {
            // Gaze time is the sample time relative to startTime, on the same scale as
            // mediaPlayDuration.
            var gazeTime = this.calculateGazeTime(info.time);
            if (this.saveStatus == DataSaveStatus.Save)
            {
                var data = this.getTwoEyesSaveData(leftGaze, rightGaze, info);
                // Only points inside the time of the scenes rendered so far are stored. For
                // example, with mediaTimeSpan 13000, points at -20 or 13000 are dropped, and
                // gazePointSeq advances only for stored points.
                if (gazeTime >= 0 && gazeTime < this.mediaTimeSpan)
                {
                    this.dataSaveViewModel.save(data);
                    gazePointSeq++;
                }

                // One queued entry is removed for each input received while saving, whether or not
                // the point was stored.
                if (this.foundFailStore.Count > 0)
                {
                    this.foundFailStore.Dequeue();
                }
            }
            else if (this.saveStatus == DataSaveStatus.Flush)
            {
                // In Flush, every point is stored until one falls past the summed time of all
                // items. That point stops saving and triggers the final flush. Stop is set before
                // the flush, so later inputs match neither branch.
                if (this.isGazeTimeExceedTotalTime(gazeTime))
                {
                    Singleton<GazeReceiverStore>.Instance.callListDebug();
                    this.saveStatus = DataSaveStatus.Stop;
                    this.dataSaveViewModel.flush();
                    return;
                }

                var data = this.getTwoEyesSaveData(leftGaze, rightGaze, info);
                this.dataSaveViewModel.save(data);
                gazePointSeq++;
            }
        }

        public void saveOneEyeGazeInput(Vector2 gaze, GazeInput info)
        {
            var gazeTime = this.calculateGazeTime(info.time);
            if (this.saveStatus == DataSaveStatus.Save)
            {
                var data = this.getOneEyeSaveData(gaze, info);
                // As in the two-eye path, only points inside the scenes rendered so far are stored.
                if (gazeTime >= 0 && gazeTime < this.mediaTimeSpan)
                {
                    this.dataSaveViewModel.save(data);
                    gazePointSeq++;
                }

                if (this.foundFailStore.Count > 0)
                {
                    this.foundFailStore.Dequeue();
                }
            }
            else if (this.saveStatus == DataSaveStatus.Flush)
            {
                // Same end-of-flush handling as the two-eye path, without the receiver debug
                // listing.
                if (this.isGazeTimeExceedTotalTime(gazeTime))
                {
                    this.saveStatus = DataSaveStatus.Stop;
                    this.dataSaveViewModel.flush();
                    return;
                }

                var data = this.getOneEyeSaveData(gaze, info);
                this.dataSaveViewModel.save(data);
                gazePointSeq++;
            }
        }

        private SaveData getTwoEyesSaveData(Vector2 leftGaze, Vector2 rightGaze, GazeInput info)
        {
            // Each eye's gaze is converted by uvCalculator and stored alongside the raw value.
            var uvLeftGaze = this.uvCalculator.getUV(leftGaze);
            var uvRightGaze = this.uvCalculator.getUV(rightGaze);
            // Recomputed from the same info.time, so it equals the value the caller tested.
            double gazeTime = this.calculateGazeTime(info.time);
            var sceneId = getSceneIdFromTime(gazeTime);
            return new SaveData(leftGaze, rightGaze, uvLeftGaze, uvRightGaze, this.gazePointSeq, gazeTime,
                sceneId, info);
        }

        private SaveData getOneEyeSaveData(Vector2 gaze, GazeInput info)
        {
            var uvGaze = this.uvCalculator.getUV(gaze);
            double gazeTime = this.calculateGazeTime(info.time);
            var sceneId = getSceneIdFromTime(gazeTime);
            return new SaveData(gaze, uvGaze, this.gazePointSeq, gazeTime,
                sceneId, info);
        }

        /// <summary>
        /// 미디어의 시간가용을 이용해서 sceneId를 추정.
        /// </summary>
        /// <param name="gazeTime"></param>
        /// <returns></returns>
        private string getSceneIdFromTime(double gazeTime)
        {
            // Returned as is only when the media list is empty.
            string sceneId = "";
            float currentGazeTime = (float) gazeTime;
            float virtualCurrentMediaTime = 0;
            float virtualLastMediaTIme = 0;
            for (int i = 0; i < MediaDataUtil.getMediaListCount(); i++)
            {
                // Each item covers the closed range from its cumulative start to its cumulative
                // end, so a boundary point goes to the earlier item. For example, with times 5000
                // and 8000, 5000 maps to the first item and 5001 to the second. A negative or
                // past-the-end time falls through and gets the last item's sceneId.
                virtualLastMediaTIme += MediaDataUtil.getMedia(i).time;
                sceneId = MediaDataUtil.getMedia(i).sceneId;
                //gazepoint는 실제 시간보다 일찍 오는 경우가 있다. 그걸 방지하기위해.
                if (currentGazeTime >= virtualCurrentMediaTime && currentGazeTime <= virtualLastMediaTIme)
                {
                    return sceneId;
                }

                virtualCurrentMediaTime += MediaDataUtil.getMedia(i).time;
            }

            return sceneId;
        }

        /// <summary>
        /// (눈 추적 시간) - (씬에서 재생된 시간) - (지연시간) = (씬의 시간) 
        /// </summary>
        /// <param name="frame_time"></param>
        /// <returns></returns>
        private double calculateGazeTime(double frame_time)
        {
            // Example: frame_time 1,000,200, startTime 996,500 and latency 0 give 3700.
            return (frame_time - this.startTime - this.fixedHardwareLatency);
        }
        
        private bool isGazeTimeExceedTotalTime(double gazeTime)
        {
            float totalMediaTIme = 0;
            // Sums every item's time, not just the rendered ones. A time equal to the total still
            // counts as inside.
            for (int i = 0; i < MediaDataUtil.getMediaListCount(); i++) totalMediaTIme += MediaDataUtil.getMedia(i).time;
            return gazeTime > totalMediaTIme;
        }

        public bool isDataSaveStatus()
        {
            // Both Save and Flush mean incoming gaze points may still be written.
            if (this.saveStatus == DataSaveStatus.Save || this.saveStatus == DataSaveStatus.Flush)
            {
                return true;
            }

            return false;
        }

        private void setWaitingMediaType(string type)
        {
            // A string that matches neither enum name leaves the previous type in place.
            if (type.Equals(MediaType.image.ToString()))
            {
                this.waitingMediaType = MediaType.image;
            }
            else if (type.Equals(MediaType.video.ToString()))
            {
                this.waitingMediaType = MediaType.video;
            }
        }

        private void setPlayingMediaType(string type)
        {
            if (type.Equals(MediaType.image.ToString()))
            {
                this.playingMediaType = MediaType.image;
            }
            else if (type.Equals(MediaType.video.ToString()))
            {
                this.playingMediaType = MediaType.video;
            }
        }

        #endregion
        #region fixed board prepare function

        private void prepareFixedImage(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("prepareFixedImage")
                .AddMessage("Start count:" + count)
                .AddBreadcrumb();
            // The next fixed-image board in rotation becomes the waiting board. It is active but
            // parked off camera until renderManager moves it to z 0 or 11.
            Singleton<RenderBoardStore>.Instance.setWaitingBoard(this.getWillPreparedFixedImageBoard());
            Singleton<RenderBoardStore>.Instance.setActiveWaitingBoard(true);
            Singleton<RenderBoardStore>.Instance.setWaitingBoardLocalPosition(this.OUTSIDE_OF_CAMERA);
            this.mainThreadNotify("DRAW_FIXED_IMAGE_AT_BOARD", count, Singleton<RenderBoardStore>.Instance.getWaitingBoard());

            // Images count as ready right after the draw request, so the chain continues
            // synchronously: renderCallback if given, otherwise afterReadyCallback.
            if (renderCallback != null)
            {
                renderCallback(count, afterReadyCallback, preRenderCallback);
            }
            else
            {
                if (afterReadyCallback != null)
                {
                    afterReadyCallback();
                }
            }
        }

        private void prepareFixedVideo(int mediaSeq, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("prepareFixedVideo")
                .AddMessage("Start count:" + mediaSeq)
                .AddBreadcrumb();
            Singleton<RenderBoardStore>.Instance.setWaitingBoard(this.getWillPreparedFixedVideoBoard());
            Singleton<RenderBoardStore>.Instance.setActiveWaitingBoard(true);
            Singleton<RenderBoardStore>.Instance.setWaitingBoardLocalPosition(this.OUTSIDE_OF_CAMERA);
            // Video readiness is asynchronous. The callbacks and index are stored in the single
            // watcher, and the chain resumes when setVideoPrepared is called. A second video
            // prepare before then overwrites the stored values.
            this.videoPrepareWatcher.setAfterReadyCallback(afterReadyCallback);
            this.videoPrepareWatcher.setRenderCallback(renderCallback);
            this.videoPrepareWatcher.setPreRenderCallback(preRenderCallback);
            this.videoPrepareWatcher.setCount(mediaSeq);
            this.mainThreadNotify("DRAW_FIXED_VIDEO_AT_BOARD", mediaSeq, Singleton<RenderBoardStore>.Instance.getWaitingBoard());
        }

        private void prepareVrImage(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("prepareVrImage")
                .AddMessage("Start count:" + count)
                .AddBreadcrumb();
            // Same flow as prepareFixedImage, using the vr-image board rotation.
            Singleton<RenderBoardStore>.Instance.setWaitingBoard(this.getWillPreparedVrImageBoard());
            Singleton<RenderBoardStore>.Instance.setActiveWaitingBoard(true);
            Singleton<RenderBoardStore>.Instance.setWaitingBoardLocalPosition(this.OUTSIDE_OF_CAMERA);
            this.mainThreadNotify("DRAW_VR_IMAGE_AT_BOARD", count, Singleton<RenderBoardStore>.Instance.getWaitingBoard());

            if (renderCallback != null)
            {
                renderCallback(count, afterReadyCallback, preRenderCallback);
            }
            else
            {
                if (afterReadyCallback != null)
                {
                    afterReadyCallback();
                }
            }
        }

        private void prepareVrVideo(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("prepareVrVideo")
                .AddMessage("Start count:" + count)
                .AddBreadcrumb();
            Singleton<RenderBoardStore>.Instance.setWaitingBoard(this.getWillPreparedVrVideoBoard());
            Singleton<RenderBoardStore>.Instance.setActiveWaitingBoard(true);
            Singleton<RenderBoardStore>.Instance.setWaitingBoardLocalPosition(this.OUTSIDE_OF_CAMERA);
            // Same deferred readiness as prepareFixedVideo, using the vr-video board rotation.
            this.videoPrepareWatcher.setAfterReadyCallback(afterReadyCallback);
            this.videoPrepareWatcher.setRenderCallback(renderCallback);
            this.videoPrepareWatcher.setPreRenderCallback(preRenderCallback);
            this.videoPrepareWatcher.setCount(count);
            this.mainThreadNotify("DRAW_VR_VIDEO_AT_BOARD", count, Singleton<RenderBoardStore>.Instance.getWaitingBoard());
        }

        private void prepareSphereImage(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("prepareSphereImage")
                .AddMessage("Start count:" + count)
                .AddBreadcrumb();
            // Same flow as prepareFixedImage, using the sphere-image board rotation.
            Singleton<RenderBoardStore>.Instance.setWaitingBoard(this.getWillPreparedSphereImageBoard());
            Singleton<RenderBoardStore>.Instance.setActiveWaitingBoard(true);
            Singleton<RenderBoardStore>.Instance.setWaitingBoardLocalPosition(this.OUTSIDE_OF_CAMERA);
            this.mainThreadNotify("DRAW_SPHERE_IMAGE_AT_BOARD", count, Singleton<RenderBoardStore>.Instance.getWaitingBoard());

            if (renderCallback != null)
            {
                renderCallback(count, afterReadyCallback, preRenderCallback);
            }
            else
            {
                if (afterReadyCallback != null)
                {
                    afterReadyCallback();
                }
            }
        }

        private void prepareSphereVideo(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            SentryManager.AddClassName(name).AddMethodName("prepareSphereVideo")
                .AddMessage("Start count:" + count)
                .AddBreadcrumb();
            Singleton<RenderBoardStore>.Instance.setWaitingBoard(this.getWillPreparedSphereVideoBoard());
            Singleton<RenderBoardStore>.Instance.setActiveWaitingBoard(true);
            Singleton<RenderBoardStore>.Instance.setWaitingBoardLocalPosition(this.OUTSIDE_OF_CAMERA);
            // Same deferred readiness as prepareFixedVideo, using the sphere-video board rotation.
            this.videoPrepareWatcher.setAfterReadyCallback(afterReadyCallback);
            this.videoPrepareWatcher.setRenderCallback(renderCallback);
            this.videoPrepareWatcher.setPreRenderCallback(preRenderCallback);
            this.videoPrepareWatcher.setCount(count);
            this.mainThreadNotify("DRAW_SPHERE_VIDEO_AT_BOARD", count, Singleton<RenderBoardStore>.Instance.getWaitingBoard());
        }
        #endregion

        private bool isNextMediaRenderNeed()
        {
            // A zero span means nothing has been rendered since initializeMediaBoard, so no switch
            // is requested.
            if (Math.Abs(this.mediaTimeSpan) < float.Epsilon) return false;
            //SaveData객체에는 즉, 이 값은 시간으로 사용된다.
            if (this.mediaPlayDuration >= this.mediaTimeSpan)
            {
                // For example, with a first scene of 5000, this becomes true once 5000 of play has
                // accumulated.
                SentryManager.AddClassName(name).AddMethodName("isNextMediaRenderNeed")
                    .AddMessage("True mediaPlayDuration:" + this.mediaPlayDuration + " mediaTimeSpan:" +
                                this.mediaTimeSpan)
                    .AddBreadcrumb();
                return true;
            }

            return false;
        }

        private IEnumerator renderNextScene(int mediaSeq, bool useCalibration)
        {
            SentryManager.AddClassName(this.name).AddMethodName($"renderNextSceneWithCalibration")
                .AddMessage("Start seq:" + mediaSeq)
                .AddBreadcrumb();
            // The new index is stored first, so playAfterReady reads the new scene's time.
            Singleton<MediaSeqStore>.Instance.setMediaSeq(mediaSeq);
            // The previous item's board is closed using that item's own scene and media type.
            this.closeManager(Singleton<RenderBoardStore>.Instance.getPlayingBoard(), mediaSeq - 1);
            Singleton<RenderBoardStore>.Instance.setPlayingBoard(null);
            if (useCalibration)
            {
                // Playback is paused for calibration. Afterwards rendering continues, and
                // afterReadyStartCallback resumes play.
                this.experimentPause();
                if (this.startCalibration(CalibrationStartType.UseCalibration))
                {
                    while (Singleton<ViewStatusStore>.Instance.isCalibration())
                    {
                        yield return new WaitForSeconds(0.1f);
                    }

                    SentryManager.AddClassName(this.name).AddMethodName($"renderWithCalibrationCheck")
                        .AddMessage("Calibraiton done seq:" + mediaSeq)
                        .AddBreadcrumb();
                }
                else
                {
                    SentryManager.sendError(
                        "[DataPlayViewModel][renderWithCalibrationCheck] can not do calibration" + mediaSeq, null);
                }
            }

            // Same camera-tracking handshake as firstChainRender, for this item.
            var cameraRemoveListener = new Subject<Unit>();
            MainThreadDispatcher.StartCoroutine(this.waitCameraRemoveAndRender(mediaSeq, cameraRemoveListener));
            var track = !(MediaDataUtil.getMedia(mediaSeq).sceneType.Equals("fixed"));
            this.cameraPrefab.setIsTracked(track, cameraRemoveListener);
            yield return null;
        }

        IEnumerator waitCameraRemoveAndRender(int seq, Subject<Unit> cameraRemoveListener)
        {
            var cameraRemoveListenerReplay = cameraRemoveListener.FirstOrDefault().Replay();
            cameraRemoveListenerReplay.Connect();
            yield return cameraRemoveListenerReplay.StartAsCoroutine();
            // A single-item list has nothing to pre-render, so no pre-render callback is passed
            // and the ready callback runs directly.
            this.renderAfterCameraRemove(seq, MediaDataUtil.getMediaListCount() == 1 ? null : preRenderCallback);
            // Cleared after the render call returns, which re-enables the per-frame check. For a
            // video pre-render, playback itself starts later, when that video reports ready.
            this.isNextMediaRendering = false;
        }

        private void renderAfterCameraRemove(int seq, RenderDelegate.PreRenderCallback preRenderCallback)
        {
            this.renderManager(seq, this.afterReadyStartCallback, preRenderCallback);
            // Asks Unity to unload assets that are no longer referenced, after each scene switch.
            Resources.UnloadUnusedAssets();
        }



        private void closeManager(GameObject board, int count)
        {
            var sceneType = MediaDataUtil.getMedia(count).sceneType;
            var mediaType = MediaDataUtil.getMedia(count).mediaType;
            SentryManager.AddClassName(name).AddMethodName("close " + sceneType + mediaType)
                .AddMessage("Start")
                .AddBreadcrumb();
            // Image boards release their texture and video boards stop their player, both through
            // main-thread notifications.
            if (mediaType.Equals(MediaType.image.ToString()))
            {
                this.closeImageBoard(board);
            }

            if (mediaType.Equals(MediaType.video.ToString()))
            {
                this.closeVideoBoard(sceneType, board);
            }

            //고정씬은 3개를 돌아가면서 러닝하는데 시점보정등에 의해 미디어가 잘못된 위치에 있는 경우가 있기 떄문에. 최대 3개의 보드중 하나만 안보이면됨. => 설계상의 문제
            if (sceneType.Equals("fixed"))
            {
                board.transform.localPosition = this.OUTSIDE_OF_CAMERA;
            }

            // Every closed board is deactivated. A prepare call reactivates it when its turn in
            // the rotation comes up again.
            board.SetActive(false);
        }

        private void closeImageBoard(GameObject board)
        {
            this.mainThreadNotify("CLOSE_IMAGE_TEXTURE", board);
        }

        private void closeVideoBoard(string sceneType, GameObject board)
        {
            this.mainThreadNotify("SET_VIDEO_STOP", board);
        }

        private bool startCalibration(CalibrationStartType type)
        {
            // Returns false and does nothing while a calibration is already running. Otherwise it
            // records the start type, marks the calibration canvas ready and loads the calibration
            // scene. Callers detect completion by polling isCalibration.
            if (Singleton<ViewStatusStore>.Instance.isStatusNotCalibration())
            {
                Singleton<CalibrationStartTypeStore>.Instance.setCalibrationStartType(type);
                Singleton<ViewStatusStore>.Instance.setStatus(ViewStatus.CalibrationCanvasViewOnReady);
                Singleton<SceneStore>.Instance.LoadScene(SceneList.CalibrationScene);
                return true;
            }

            return false;
        }

        private void addRxEventForViewStatus()
        {
            //종료상태 구독
            Singleton<ViewStatusStore>.Instance.status
                .Where(status => status.Equals(ViewStatus.EndExperiment))
                .Subscribe(_ =>
                {
                    // EndExperiment switches to Flush, Play to Save, and Pause plus the three
                    // error pauses to Stop. Any other status leaves saveStatus as it was.
                    this.saveStatus = DataSaveStatus.Flush;
                }).AddTo(this.gameObject);

            //실행상태 구독
            Singleton<ViewStatusStore>.Instance.status
                .Where(status => status.Equals(ViewStatus.Play))
                .Subscribe(_ =>
                {
                    this.saveStatus = DataSaveStatus.Save;
                }).AddTo(this.gameObject);

            //일시정지상태 구독
            Singleton<ViewStatusStore>.Instance.status
                .Where(status => status.Equals(ViewStatus.Pause))
                .Subscribe(_ =>
                {
                    this.saveStatus = DataSaveStatus.Stop;
                }).AddTo(this.gameObject);

            //카메라 에러 일시정지 구독
            Singleton<ViewStatusStore>.Instance.status
                .Where(status => status.Equals(ViewStatus.Pause_cameraStreamError))
                .Subscribe(_ =>
                {
                    this.saveStatus = DataSaveStatus.Stop;
                }).AddTo(this.gameObject);

            //시선추적 에러 일시정지 구독
            Singleton<ViewStatusStore>.Instance.status
                .Where(status => status.Equals(ViewStatus.Pause_eyeTrackingError))
                .Subscribe(_ =>
                {
                    this.saveStatus = DataSaveStatus.Stop;
                }).AddTo(this.gameObject);

            //VrHmd 에러 일시정지 구독
            Singleton<ViewStatusStore>.Instance.status
                .Where(status => status.Equals(ViewStatus.Pause_vrHmdError))
                .Subscribe(_ =>
                {
                    this.saveStatus = DataSaveStatus.Stop;
                }).AddTo(this.gameObject);
        }
        #region OtherFunctions

        private void restartTimer()
        {
            this.timer.Stop();
            this.timer.Reset();
            // Reset followed by Start makes Elapsed count from zero.
            this.timer.Start();
        }

        private void accumulateMediaTimeSpan()
        {
            // Adds the change in the scene's clock since the last frame. For example, image
            // stopwatch readings of 1200 and then 1216 add 16 to mediaPlayDuration.
            if (this.playingMediaType.Equals(MediaType.image))
            {
                this.beforeMediaPlayDuration = this.currMediaPlayDuration;
                this.currMediaPlayDuration = (float)this.timer.Elapsed.TotalMilliseconds;
                this.mediaPlayDuration += this.currMediaPlayDuration - this.beforeMediaPlayDuration;
            }
            else if (this.playingMediaType.Equals(MediaType.video))
            {
                this.beforeMediaPlayDuration = currMediaPlayDuration;
                // Video scenes use the video player's current time as their clock instead of the
                // stopwatch.
                this.currMediaPlayDuration = Singleton<VideoPlayerStore>.Instance.getCurrentVideoTime();
                this.mediaPlayDuration += this.currMediaPlayDuration - this.beforeMediaPlayDuration;
            }
        }

        public void adjustVideoTime()
        {
            // Makes isNextMediaRenderNeed true on the next played frame, once a scene has been
            // rendered, which skips the rest of the current scene.
            this.mediaPlayDuration = this.mediaTimeSpan;
        }

        #endregion

        #region VideoPrepareWatcher

        private void StartVideoPrepareWatcher()
        {
            // One watcher serves all three video prepare paths.
            this.videoPrepareWatcher = new VideoPrepareWatcher();
        }

        /// <summary>
        /// Holds the pending callbacks and media index of the video being prepared, and runs them
        /// when setVideoPrepared reports it ready. A count of -1 marks that nothing is pending.
        /// </summary>
        public class VideoPrepareWatcher
        {
            private RenderDelegate.AfterReadyCallback afterReadyCallback;
            private RenderDelegate.RenderCallback renderCallback;
            private RenderDelegate.PreRenderCallback preRenderCallback;
            private int count;
            /// <summary>
            /// 비디오가 준비되었을 때 콜백
            /// </summary>
            public VideoPrepareWatcher()
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                    .AddMessage("initialize").AddBreadcrumb();
                this.count = -1;
            }

            public void setAfterReadyCallback(RenderDelegate.AfterReadyCallback afterReadyCallback)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                    .AddCategory("setAfterReadyCallback")
                    .AddMessage("preRenderCallback")
                    .AddBreadcrumb();
                this.afterReadyCallback = afterReadyCallback;
            }

            public void setRenderCallback(RenderDelegate.RenderCallback renderCallback)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                    .AddCategory("setRenderCallback")
                    .AddMessage("renderCallback")
                    .AddBreadcrumb();
                this.renderCallback = renderCallback;
            }

            public void setPreRenderCallback(RenderDelegate.PreRenderCallback preRenderCallback)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                    .AddCategory("setPreRenderCallback")
                    .AddMessage("preRenderCallback")
                    .AddBreadcrumb();
                this.preRenderCallback = preRenderCallback;
            }

            public void setCount(int count)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                    .AddCategory("setCount")
                    .AddMessage("count:" + count)
                    .AddBreadcrumb();
                this.count = count;
            }

            //여기서 콜백을 하는게 가장 안정적
            public void setVideoPrepared()
            {
                // renderCallback takes precedence: it promotes the prepared board and pre-renders
                // the next item. With only afterReadyCallback, as when pre-rendering one item
                // ahead, the current scene starts playing.
                if (renderCallback != null)
                {
                    // A missing index is reported, but the callback still runs with -1.
                    if (count == -1)
                    {
                        SentryManager.sendError("[DataPlayManager][VideoPrepareWatcher][setVideoPrepared] count == -1", null);
                    }
                    SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                        .AddCategory("setVideoPrepared")
                        .AddMessage("count:" + count + " done, call renderCallback")
                        .AddBreadcrumb();
                    renderCallback(count, afterReadyCallback, preRenderCallback);
                }
                else if (afterReadyCallback != null)
                {
                    SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                        .AddCategory("setVideoPrepared")
                        .AddMessage("count:" + count + " done, call afterReadyCallback")
                        .AddBreadcrumb();
                    afterReadyCallback();
                }
                // The index is reset after the callbacks run. The callbacks themselves stay until
                // the next prepare sets them.
                this.count = -1;

                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher")
                    .AddCategory("setVideoPrepared")
                    .AddMessage("count reset to -1 correctly")
                    .AddBreadcrumb();

            }
        }

        #endregion
    }
}
