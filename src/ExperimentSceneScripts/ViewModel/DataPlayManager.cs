/*
 * Runs an experiment's media sequence and turns incoming gaze samples into timestamped records.
 * Media are chained one step ahead. preRenderManager loads the next media onto a rotating waiting
 * board parked off camera. renderManager promotes that board to playing, adds its time to the
 * cumulative mediaTimeSpan, and prepares the following media; playback starts through
 * playAfterReady only after that preparation ends. Each frame, Update adds the playing clock's
 * progress to mediaPlayDuration. Once that reaches mediaTimeSpan, it closes the board, optionally
 * calibrates, waits for a camera signal and renders the next media, or ends the experiment after
 * the last one. Gaze times are measured from a startTime that setStartTime back-dates by the time
 * already played, and saveStatus decides whether samples are saved, flushed or ignored;
 * renderManager(0) promotes the board initializeMediaBoard prepared, so that call comes first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ExperimentSceneScripts.Utils;
using ExperimentSceneScripts.ViewModel;
using JetBrains.Annotations;
using PublicScripts;
using PublicScripts.Store;
using UniRx;
using UnityEngine;

namespace ExperimentSceneScripts.ViewModel
{
    /**
     * 이 곳은 응시 데이터를 수집하고 미디어를 플레이 시킨다.
     */
    public class DataPlayManager : MonoBehaviourWrapper
    {
        /**
         * ready를 목적으로 하는 콜백은 멀리보낼 수 있음
         */
        RenderDelegate.AfterReadyCallback afterReadyStartCallback;
        /// <summary>
        /// These delegates are bound in StartInitCallbacks; the start and pre-render ones are what
        /// waitCameraRemoveAndRender feeds into renderManager to keep the chain going.
        /// </summary>
        RenderDelegate.AfterReadyCallback afterReadyPauseCallback;
        RenderDelegate.PreRenderCallback preRenderCallback;
        RenderDelegate.RenderCallback renderCallback;
        
        /**
         * Prapare 할때 어떤 보드를 준비시킬지 세기 위한 변수
         */
        private int fixedImageBoardCount;
        /// <summary>
        /// These counters are only ever incremented, never reset, so the board rotation carries
        /// over when initializeMediaBoard starts a new run.
        /// </summary>
        private int fixedVideoBoardCount;
        private int sphereImageBoardCount;
        private int sphereVideoBoardCount;
        private int vrImageBoardCount;
        private int vrVideoBoardCount;
        
        /// <summary>
        /// Sum of the time of every media rendered so far, i.e. the point on the playback clock
        /// where the current media ends; e.g. media of 5000 and 3000 give 8000 while the second
        /// plays.
        /// </summary>
        private float mediaTimeSpan;                // 현재까지 총 플레이해야할 시간
        private int mediaSeq;                       // 미디어 시퀀스
        
        /// <summary>
        /// Last two readings of the playing media's clock (stopwatch milliseconds for images,
        /// player time for videos); their difference is what each frame adds to mediaPlayDuration.
        /// </summary>
        private float beforeMediaPlayDuration;      // 이전 미디어 재생 시간
        private float currMediaPlayDuration;        // 현재 미디어 재생 시간
        
        private double fixedHardwareLatency;        // 하드웨어 레이턴시
        /// <summary>
        /// Unix milliseconds back-dated by mediaPlayDuration in setStartTime, so gaze times count
        /// playing time only.
        /// </summary>
        private double startTime;                   // 실험 시작 시간을 저장
        
        /// <summary>
        /// Save stores in-range gaze samples, Flush keeps storing until a sample lies past the
        /// total media time and then flushes, Stop ignores samples.
        /// </summary>
        public DataSaveStatus saveStatus { get; set; }

        /// <summary>
        /// Playing time accumulated frame by frame across all media, pauses excluded;
        /// UpdateDataPlay compares it with mediaTimeSpan to decide when to move on.
        /// </summary>
        private float mediaPlayDuration // 전체 미디어 플레이 타임
        {
            set;
            get;
        }
        
        /// <summary>
        /// Set when a board is promoted and copied to playingMediaType only in playAfterReady, so
        /// the per-frame clock keeps reading the old type until the new media really starts.
        /// </summary>
        private string waitingMediaType;     // 준비중인 미디어 타입
        private string playingMediaType;     // 플레이중인 미디어 타입
        
        /// <summary>
        /// Boards are parked here while being prepared, and fixed boards are moved back here when
        /// closed.
        /// </summary>
        private readonly Vector3 OUTSIDE_OF_CAMERA = new Vector3(0, 0, -10000);
        
        private float nextMediaRenderTimeDiff = 5f;
        private float playbackSpeed = 1f;

        /// <summary>
        /// Clock for image media only; video progress is read from the video player instead.
        /// </summary>
        public Stopwatch timer = new Stopwatch(); // 미디어 재생 시간 측정
        /// <summary>
        /// True from the moment the next media is requested until waitCameraRemoveAndRender has
        /// rendered it, so UpdateDataPlay does not request it again on the frames in between.
        /// </summary>
        private bool isNextMediaRendering;
        
        Queue<Vector2> foundFailStore = new Queue<Vector2>();  // 웹캠 얼굴 데이터 찾기 실패시 사용
        int gazePointSeq = 1;  // 시선 데이터 일련번호
        
        /// <summary>
        /// When non-zero, experimentPause rewinds mediaPlayDuration (and a playing video) to this
        /// value once and then clears it.
        /// </summary>
        private float recoverTime;
        
        DataPlayViewManager dataPlayViewManager;
        CalibrationClient calibrationClient;
        ExperimentManager experimentManager;
        WinGazeReceiver winGazeReceiver;
        UVCalculator uvCalculator;
        DrawManager drawManager;
        DataSaveManager dataSaveManager;    
        CameraPrefab cameraPrefab;

        /**
         * 미디어 타입에 해당하는 보드 
         */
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

        /**
         * 보드에 쓰이는 머티리얼
         */
        public Material vrImageMatarial1;
        public Material vrImageMatarial2;
        public Material vrImageMatarial3;
        public Material sphereImageMaterial1;
        public Material sphereImageMaterial2;
        public Material sphereImageMaterial3;
        public Material fixedImageMaterial1;
        public Material fixedImageMaterial2;
        public Material fixedImageMaterial3;
        public Material fixedVideoMaterial1;
        public Material fixedVideoMaterial2;
        public Material fixedVideoMaterial3;
        public Material sphereVideoMaterial1;
        public Material sphereVideoMaterial2;
        public Material sphereVideoMaterial3;
        public Material vrVideoMatarial1;
        public Material vrVideoMatarial2;
        public Material vrVideoMatarial3;
        
        /// <summary>
        /// Replaced by a new instance in Start; holds the continuation for a video that is still
        /// loading.
        /// </summary>
        public VideoPrepareWatcher videoPrepareWatcher;
        

        /// <summary>
        /// Releases a board after its media: image boards get the texture cleared on their matching
        /// asset material, video boards are stopped, and every board is deactivated. sceneType and
        /// mediaType are those of the media the board showed; see closeManager.
        /// </summary>
        private void closeBoard(string sceneType, string mediaType, GameObject board)
        {
            // eg (sceneType) fixed + (mediaType) video Board Close function
            if (mediaType.Equals(MediaType.image.ToString()))
            {
                if (getMaterialOfBoard(board) != null)
                {
                    getMaterialOfBoard(board).SetTexture("_MainTex", null);
                    board.GetComponent<MeshRenderer>().material = getMaterialOfBoard(board);
                }
                else
                {
                    SentryManager.sendError("[DataPlayManager][close " + sceneType + mediaType + " ] Fail getMaterialOfBoard (board) == null");
                }
            }else if (mediaType.Equals(MediaType.video.ToString()))
            {
                VideoPlayerStore.Instance.Stop(board);
            }

            // Only fixed boards are moved away; sphere and vr boards are just deactivated.
            if (sceneType.Equals("fixed"))
            {
                board.transform.localPosition = OUTSIDE_OF_CAMERA;
            }
            board.SetActive(false);
        }

        /// <summary>
        /// Rotates over the three fixed image boards. The counter is incremented first, so
        /// successive calls return board2, board3, board1, board2 and so on (1 % 3 == 1, 2 % 3 ==
        /// 2, 3 % 3 == 0).
        /// </summary>
        private GameObject getWillPreparedFixedImageBoard()
        {
            this.fixedImageBoardCount++;
            if (this.fixedImageBoardCount % 3 == 0)
            {
                return this.fixedImageBoard1;
            }

            if (this.fixedImageBoardCount % 3 == 1)
            {
                return this.fixedImageBoard2;
            }

            return this.fixedImageBoard3;
        }
        /// <summary>
        /// Same rotation as the fixed image boards, with its own counter; the four methods below do
        /// the same for their board types.
        /// </summary>
        private GameObject getWillPreparedFixedVideoBoard()
        {
            this.fixedVideoBoardCount++;
            if (this.fixedVideoBoardCount % 3 == 0)
            {
                return this.fixedVideoBoard1;
            }

            if (this.fixedVideoBoardCount % 3 == 1)
            {
                return this.fixedVideoBoard2;
            }

            return this.fixedVideoBoard3;
        }
        private GameObject getWillPreparedSphereImageBoard()
        {
            this.sphereImageBoardCount++;
            if (this.sphereImageBoardCount % 3 == 0)
            {
                return this.sphereImageBoard1;
            }

            if (this.sphereImageBoardCount % 3 == 1)
            {
                return this.sphereImageBoard2;
            }

            return this.sphereImageBoard3;
        }
        private GameObject getWillPreparedSphereVideoBoard()
        {
            this.sphereVideoBoardCount++;
            if (this.sphereVideoBoardCount % 3 == 0)
            {
                return this.sphereVideoBoard1;
            }

            if (this.sphereVideoBoardCount % 3 == 1)
            {
                return this.sphereVideoBoard2;
            }

            return this.sphereVideoBoard3;
        }
        private GameObject getWillPreparedVrImageBoard()
        {
            this.vrImageBoardCount++;
            if (this.vrImageBoardCount % 3 == 0)
            {
                return this.vrImageBoard1;
            }

            if (this.vrImageBoardCount % 3 == 1)
            {
                return this.vrImageBoard2;
            }

            return this.vrImageBoard3;
        }
        private GameObject getWillPreparedVrVideoBoard()
        {
            this.vrVideoBoardCount++;
            if (this.vrVideoBoardCount % 3 == 0)
            {
                return this.vrVideoBoard1;
            }

            if (this.vrVideoBoardCount % 3 == 1)
            {
                return this.vrVideoBoard2;
            }

            return this.vrVideoBoard3;
        }

        /// <summary>
        /// Maps a board back to the asset material it uses. Renderer.material returns a
        /// per-renderer instance whose name begins with the asset's name, so names are compared by
        /// prefix and the first match in the order below wins. No match is reported and returns
        /// null.
        /// </summary>
        private Material getMaterialOfBoard(GameObject board)
        {
            var boardName = board.GetComponent<Renderer>().material.name;
            if (boardName.StartsWith(fixedImageMaterial1.name))
            {
                return fixedImageMaterial1;
            }
            
            if (boardName.StartsWith(fixedImageMaterial2.name))
            {
                return fixedImageMaterial2;
            }
            
            if (boardName.StartsWith(fixedImageMaterial3.name))
            {
                return fixedImageMaterial3;
            }

            if (boardName.StartsWith(sphereImageMaterial1.name))
            {
                return sphereImageMaterial1;
            }
            
            if (boardName.StartsWith(sphereImageMaterial2.name))
            {
                return sphereImageMaterial2;
            }
            
            if (boardName.StartsWith(sphereImageMaterial3.name))
            {
                return sphereImageMaterial3;
            }

            if (boardName.StartsWith(vrImageMatarial1.name))
            {
                return vrImageMatarial1;
            }
            
            if (boardName.StartsWith(vrImageMatarial2.name))
            {
                return vrImageMatarial2;
            }
            
            if (boardName.StartsWith(vrImageMatarial3.name))
            {
                return vrImageMatarial3;
            }

            if (boardName.StartsWith(vrVideoMatarial1.name))
            {
                return vrVideoMatarial1;
            }
            
            if (boardName.StartsWith(vrVideoMatarial2.name))
            {
                return vrVideoMatarial2;
            }
            
            if (boardName.StartsWith(vrVideoMatarial3.name))
            {
                return vrVideoMatarial3;
            }
            
            SentryManager.sendError("[DataPlayManager][getMaterialOfBoard] return null");
            return null;
        }

        /// <summary>
        /// Promotes the prepared board to playing and empties the waiting slot so the next
        /// preRenderManager call can fill it; zValue is chosen in renderManager.
        /// </summary>
        private void waitingBoardToPlayingBoard(float zValue, string mediaType)
        {
            RenderBoardStore.Instance.setWaitingBoardToPlayingBoard();
            RenderBoardStore.Instance.setWaitingBoard(null);
            RenderBoardStore.Instance.setPlayingBoardLocalPosition(new Vector3(0f, 0f, zValue));
            // Stored as the waiting type, not the playing one: playAfterReady copies it once
            // playback really begins.
            this.waitingMediaType = mediaType;
        }

        /// <summary>
        /// Binds the instance methods once so the same delegates can be passed down the render
        /// chain and into VideoPrepareWatcher.
        /// </summary>
        private void StartInitCallbacks()
        {
            // 콜백 주입.
            this.afterReadyStartCallback = playAfterReady;
            this.afterReadyPauseCallback = pauseAfterReady;
            this.preRenderCallback = preRenderManager;
            this.renderCallback = renderManager;
        }

        /**
         * 콜백
         */
        public void playAfterReady()
        {
            // Last step of each render chain: starts the promoted media once the following media
            // is prepared (or at once when there is none), turns status and saving on, and
            // back-dates startTime.
            SentryManager.AddClassName(name).
                AddMethodName("playAfterReady").
                AddMessage("Start mediaPlayDuration:" + mediaPlayDuration).
                AddBreadcrumb();

            // The first media can start after a calibration pause, so status is forced back to
            // Play here.
            if (ViewStatusStore.Instance.getStatus() != ViewStatus.Play)
            {
                // 실험 시작이 play가 되더라면 내가 시작 확인함.
                ViewStatusStore.Instance.setStatus(ViewStatus.Play);
            }
            saveStatus = DataSaveStatus.Save;

            //MediaPlay
            this.playingMediaType = this.waitingMediaType;
            // Images restart the stopwatch from zero; mediaPlayDuration keeps its total and only
            // the frame deltas read from the timer are added from now on.
            if (this.playingMediaType == MediaType.image.ToString())
            {
                this.timer.Stop();
                this.timer.Reset();
                this.beforeMediaPlayDuration = 0f;
                this.currMediaPlayDuration = 0f;
                this.timer.Start();
            }
            else if (this.playingMediaType == MediaType.video.ToString())
            {
                this.dataPlayViewManager.setVideoTime(RenderBoardStore.Instance.getPlayingBoard(), 0f);
                // Elapsed time inside the current media is its time minus what is left of
                // mediaTimeSpan. E.g. time 3000, mediaTimeSpan 8000, mediaPlayDuration 5100 gives
                // 3000 - 2900 = 100; Max turns negative results into 0.
                this.beforeMediaPlayDuration = Mathf.Max(0, MediaDataUtil.getMedia(mediaSeq).time - (this.mediaTimeSpan - this.mediaPlayDuration));
                this.currMediaPlayDuration = Mathf.Max(0, MediaDataUtil.getMedia(mediaSeq).time - (this.mediaTimeSpan - this.mediaPlayDuration));
                this.dataPlayViewManager.videoPlay(RenderBoardStore.Instance.getPlayingBoard());
            }

            // Runs after the clock readings are reset, so startTime is back-dated by the
            // mediaPlayDuration already reached.
            setStartTime();
            experimentManager.setPlayAndPauseButtonPlay();
        }

        /// <summary>
        /// Hides the playing board and halts its clock. A video is also seeked to the elapsed time
        /// within the current media, computed as in playAfterReady and truncated to int, and then
        /// paused. endExperiment runs this.
        /// </summary>
        public void pauseAfterReady()
        {
            SentryManager.AddClassName(name).
                AddMethodName("pauseAfterReady").
                AddMessage("Start mediaPlayDuration:" + mediaPlayDuration).
                AddBreadcrumb();

            // The playing slot is null between renderNextScene closing one media and renderManager
            // promoting the next.
            if (RenderBoardStore.Instance.getPlayingBoard() != null)
            {
                RenderBoardStore.Instance.setActivePlayingBoard(false);
            }

            if (this.playingMediaType == MediaType.image.ToString())
            {
                this.timer.Stop();
            }
            else if (this.playingMediaType == MediaType.video.ToString() && RenderBoardStore.Instance.getPlayingBoard() != null)
            {
                this.dataPlayViewManager.setVideoTime(RenderBoardStore.Instance.getPlayingBoard(), (int)Mathf.Max(0, MediaDataUtil.getMedia(mediaSeq).time - (this.mediaTimeSpan - this.mediaPlayDuration)));
                this.dataPlayViewManager.videoPause(RenderBoardStore.Instance.getPlayingBoard());
            }
        }

        /**
         * @param currentMediaSeq model은 종료됐을때 가진 미디어 시퀀스가 끝났음을 의미하는중, 종료했을때는 -1, 종료전까진 0,1,2,3 이런느낌
         */
        private void preRenderManager(int currentMediaSeq, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            // Loads media currentMediaSeq onto a fresh waiting board, then either renders it
            // through renderCallback or runs afterReadyCallback. Past the end of the list it
            // clears the waiting slot and runs only afterReadyCallback, which is how the last
            // media still starts. Any other scene or media type prepares nothing and invokes no
            // callback.
            SentryManager.AddClassName(name).
                AddMethodName("preRenderManager").
                AddMessage("Start currentMediaCount:" + currentMediaSeq).
                AddBreadcrumb();
            if (this.CompareWithMediaCountToAvoidOverRendering(currentMediaSeq))
            {
                RenderBoardStore.Instance.setWaitingBoard(null);
                afterReadyCallback?.Invoke();
                return;
            }

            var sceneType = MediaDataUtil.getMedia(currentMediaSeq).sceneType;
            var mediaType = MediaDataUtil.getMedia(currentMediaSeq).mediaType;
            
            if (sceneType == "fixed")
            {
                if (mediaType == MediaType.image.ToString())
                {
                    this.prepareFixedImage(currentMediaSeq, afterReadyCallback, renderCallback, preRenderCallback);
                } 
                else if (mediaType == MediaType.video.ToString())
                {
                    this.prepareFixedVideo(currentMediaSeq, afterReadyCallback, renderCallback, preRenderCallback);
                }
            }
            else if (sceneType == "sphere")
            {
                if (mediaType == MediaType.image.ToString())
                {
                    this.prepareSphereImage(currentMediaSeq, afterReadyCallback, renderCallback, preRenderCallback);
                } 
                else if (mediaType == MediaType.video.ToString())
                {
                    this.prepareSphereVideo(currentMediaSeq, afterReadyCallback, renderCallback, preRenderCallback);
                }
            }
            else if (sceneType == "vr")
            {
                if (mediaType == MediaType.image.ToString())
                {
                    this.prepareVrImage(currentMediaSeq, afterReadyCallback, renderCallback, preRenderCallback);
                } 
                else if (mediaType == MediaType.video.ToString())
                {
                    this.prepareVrVideo(currentMediaSeq, afterReadyCallback, renderCallback, preRenderCallback);
                }
            }
        }
        
        /**
         * @param currMediaSeq model은 종료됐을때 가진 미디어 카운트가 끝났음을 의미하는중, 종료했을때는 -1, 종료전까진 0,1,2,3 이런느낌
         */
        public void renderManager(int currMediaSeq, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            // Makes media currMediaSeq the playing one and moves mediaTimeSpan to its end point,
            // so UpdateDataPlay switches once mediaPlayDuration reaches the new value.
            SentryManager.AddClassName(name).
                AddMethodName("renderManager").
                AddMessage("Start count:" + currMediaSeq).
                AddBreadcrumb();
            
            this.mediaTimeSpan += MediaDataUtil.getMedia(currMediaSeq).time;     // 전체 미디어 시간 계속 더함

            var sceneType = MediaDataUtil.getMedia(currMediaSeq).sceneType;
            var mediaType = MediaDataUtil.getMedia(currMediaSeq).mediaType;

            SentryManager.AddClassName(name).
                AddMethodName("render " + sceneType + " " + mediaType).
                AddMessage("Start count:" + currMediaSeq).
                AddBreadcrumb();
            
            // vr boards are placed at z 11; fixed and sphere boards at 0.
            var zValue = sceneType.Equals("vr") ? 11f : 0f;
            waitingBoardToPlayingBoard(zValue, mediaType);

            // The next media is prepared before this one starts: afterReadyCallback is passed down
            // and runs only once that preparation finishes.
            renderAsCallback(currMediaSeq, afterReadyCallback, preRenderCallback);
        }

        /// <summary>
        /// Prepares media count + 1 with null render and pre-render callbacks, so the look-ahead
        /// stops after one media and only afterReadyCallback continues. Without a pre-render
        /// callback it starts playback directly.
        /// </summary>
        private void renderAsCallback(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            if (preRenderCallback != null)
            {
                preRenderCallback(count+1, afterReadyCallback, null, null);
            }
            else
            {
                afterReadyCallback?.Invoke();
            }
        }

        /// <summary>
        /// True once the index is past the last media, e.g. 3 for a list of three.
        /// </summary>
        private bool CompareWithMediaCountToAvoidOverRendering(int currentMediaCount)
        {
            return (currentMediaCount >= MediaDataUtil.getMediaListCount());
        }

        private void Awake()
        {
            AwakeDeclareMonoBehavior();
        }

        private void Start()
        {
            StartInitCallbacks();
            StartVideoPrepareWatcher();
            
            saveStatus = DataSaveStatus.Stop;
        }

        private void Update()
        {
            UpdateDataPlay();
            UpdateDeclareAccordingToEyeType();
        }

        /// <summary>
        /// Per-frame driver while status is Play. It adds this frame's playing time, and when the
        /// current media's end is reached it starts rendering the next media, with calibration if
        /// that media asks for it. After the last media it ends the experiment.
        /// </summary>
        private void UpdateDataPlay()
        {
            if (ViewStatusStore.Instance.isPlay())
            {
                if (isNextMediaRendering)  // mediaPlayDuration 이 gt mediaTimeSpan일때 다음 미디어 렌더중임!
                {
                    return;
                }
                
                accumulateMediaTimeSpan();

                if (isNextMediaRenderNeed())
                {
                    // While calibrating, the switch is retried on the next frame;
                    // isNextMediaRendering has not been set yet, so nothing stays blocked.
                    if (calibrationClient.isDoingCalibration())
                    {
                        return;   // 캘리브레이션중이면 넘어가기
                    }
                    
                    // Set before the coroutine starts, so later frames skip until
                    // waitCameraRemoveAndRender clears it.
                    isNextMediaRendering = true;
                    var nextMediaSeq = this.mediaSeq + 1;  // 다음 미디어 시퀀스
                    if (nextMediaSeq < MediaDataUtil.getMediaList().Count)  //다음 미디어 시퀀스 < 전체 시퀀스
                    {
                        var isCalibrationNeeded = MediaDataUtil.getMedia(nextMediaSeq).useCalibration;
                        StartCoroutine(isCalibrationNeeded ? renderNextSceneWithCalibration(nextMediaSeq) : renderNextScene(nextMediaSeq));
                    }
                    else
                    {
                        this.endExperiment();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the change in the playing media's clock since the last frame, e.g. stopwatch
        /// readings of 1000 then 1500 add 500. Any other playing type, such as the empty string
        /// left by initializeMediaBoard, adds nothing.
        /// </summary>
        private void accumulateMediaTimeSpan()
        {
            if (playingMediaType == MediaType.image.ToString())
            {
                beforeMediaPlayDuration = currMediaPlayDuration;
                currMediaPlayDuration = (float)this.timer.Elapsed.TotalMilliseconds;
                mediaPlayDuration += currMediaPlayDuration - beforeMediaPlayDuration;
            }
            else if (playingMediaType == MediaType.video.ToString())
            {
                beforeMediaPlayDuration = currMediaPlayDuration;
                currMediaPlayDuration = VideoPlayerStore.Instance.getCurrentVideoTime();
                mediaPlayDuration += currMediaPlayDuration - beforeMediaPlayDuration;
            }
        }

        /// <summary>
        /// mediaTimeSpan stays 0 until the first renderManager call, so nothing switches before the
        /// first media is rendered. After that it is true once the playing time reaches the current
        /// media's end.
        /// </summary>
        private bool isNextMediaRenderNeed()
        {
            if (Math.Abs(mediaTimeSpan) < float.Epsilon)
            {
                return false;
            }
            
            if (mediaPlayDuration >= mediaTimeSpan)
            {
                SentryManager.AddClassName(name).
                    AddMethodName("isNextMediaRenderNeed").
                    AddMessage("True mediaPlayDuration:" + mediaPlayDuration + " mediaTimeSpan:" + mediaTimeSpan).
                    AddBreadcrumb();
                return true;
            }
            
            return false;
        }

        /**
         * 다음 씬을 renderer하는 함수.
         */
        IEnumerator renderNextScene(int seq)
        {
            // Switches to media seq. It closes the board of seq - 1 and clears the playing slot,
            // then waits for the camera signal before rendering seq, whose board was already
            // prepared during the previous render.
            SentryManager.AddClassName(name).AddMethodName("renderNextScene").AddMessage("Start seq:" + seq).AddBreadcrumb();

            /**
             * 다음 씬을 그리지 말고, 먼저 카메라를 지운다.
             * 거기서 delegate에 의해 그리도록한다.
             * 기존 카메라가 움직이는중에 뷰보드가 바뀌는것이 보기에 이상하기 떄문.
             */
            this.mediaSeq = seq;
            this.closeManager(RenderBoardStore.Instance.getPlayingBoard(), seq - 1);
            RenderBoardStore.Instance.setPlayingBoard(null);
            if (drawManager.getDrawingFlag())
            {
                drawManager.setDrawing(true);
            }

            // The listener coroutine is started before setIsTracked receives the subject; its
            // connected Replay keeps the first emission for StartAsCoroutine.
            var cameraRemoveListener = new Subject<Unit>();
            MainThreadDispatcher.StartCoroutine(this.waitCameraRemoveAndRender(seq, cameraRemoveListener));
            // Fixed scenes turn camera tracking off; sphere and vr scenes turn it on.
            bool isCameraTracking = !MediaDataUtil.getMedia(seq).sceneType.Equals("fixed");
            cameraPrefab.setIsTracked(isCameraTracking, cameraRemoveListener);
            yield return null;
        }

        IEnumerator renderNextSceneWithCalibration(int seq)
        {
            // Same switch as renderNextScene, with a pause and calibration between closing the old
            // board and rendering the new one. Drawing is turned off for the calibration and
            // turned back on afterwards only if it was on.
            SentryManager.AddClassName(name).AddMethodName("renderNextSceneWithCalibration").AddMessage("Start seq:" + seq).AddBreadcrumb();
            
            mediaSeq = seq;
            closeManager(RenderBoardStore.Instance.getPlayingBoard(), seq - 1);
            RenderBoardStore.Instance.setPlayingBoard(null);
            
            var isDrawingGazeSphere = this.drawManager.getDrawingFlag();
            SentryManager.AddClassName(name).AddMethodName("renderWithCalibrationCheck").AddMessage("useCalibration true seq:" + seq).AddBreadcrumb();

            if (isDrawingGazeSphere)
            {
                this.drawManager.setDrawing(false);
            }
            // Sets status to Pause and saving to Stop; playAfterReady later switches both back.
            experimentPause();
            
            // If calibration cannot start, the error is reported and the next media is rendered
            // anyway.
            var isCalibrationStarted = calibrationClient.startCalibration();
            if (isCalibrationStarted)
            {
                // Polled every 0.1 s; UpdateDataPlay does not advance meanwhile, since
                // isNextMediaRendering is set and status is Pause.
                while (calibrationClient.isDoingCalibration())
                {
                    yield return new WaitForSeconds(0.1f);
                }
                SentryManager.AddClassName(name).AddMethodName("renderWithCalibrationCheck").AddMessage("Calibraiton done seq:" + seq).AddBreadcrumb();
            }
            else
            {
                SentryManager.sendError("[DataPlayManager][renderWithCalibrationCheck] can not do calibration" + seq);
            }
            
            if (isDrawingGazeSphere)
            {
                this.drawManager.setDrawing(true);
            }

            var cameraRemoveListener = new Subject<Unit>();
            MainThreadDispatcher.StartCoroutine(waitCameraRemoveAndRender(seq, cameraRemoveListener));
            bool isCameraTracking = !MediaDataUtil.getMedia(seq).sceneType.Equals("fixed");
            this.cameraPrefab.setIsTracked(isCameraTracking, cameraRemoveListener);
            yield return null;
        }
        
        /**
         * 첫번째 Render의 경우 Calibration 체크, 카메라 Remove Wait
         */
        public void checkUseCalibration()
        {
            // Entry point for the first media. renderListener gates firstChainRender and fires
            // either at once or after calibration for media 0 ends, whether or not calibration
            // could start.
            var isCalibrationNeeded = MediaDataUtil.getMedia(0).useCalibration;

            var renderListener = new Subject<Unit>();
            MainThreadDispatcher.StartCoroutine(this.waitRenderListener(renderListener));
            if (isCalibrationNeeded)
            {
                this.drawManager.setDrawing(false);
                experimentPause();
                MainThreadDispatcher.StartCoroutine(playCalibration(renderListener));
            }
            else
            {
                renderListener.OnNext(Unit.Default);
            }
        }

        IEnumerator waitRenderListener(Subject<Unit> renderListener)  // 첫번째 Render 프로세스
        {
            // FirstOrDefault completes after one value; Replay with Connect subscribes now and
            // buffers that value, so an OnNext sent before StartAsCoroutine subscribes is not
            // lost.
            var renderListenerReplay = renderListener.FirstOrDefault().Replay();
            renderListenerReplay.Connect();
            yield return renderListenerReplay.StartAsCoroutine();
            firstChainRender();
        }

        /**
         * Render Chain 의 시작점.
         */
        void firstChainRender()
        {
            // Sets drawing to whatever the flag says, undoing the setDrawing(false) done for
            // calibration in checkUseCalibration.
            this.drawManager.setDrawing(this.drawManager.getDrawingFlag());
            
            var cameraRemoveListener = new Subject<Unit>();
            // Same camera wait as renderNextScene, but for media 0.
            MainThreadDispatcher.StartCoroutine(this.waitCameraRemoveAndRender(0, cameraRemoveListener));
            bool isCameraTracking = !MediaDataUtil.getMedia(0).sceneType.Equals("fixed");
            cameraPrefab.setIsTracked(isCameraTracking, cameraRemoveListener);
        }

        /**
         * 카메라 리무브 될때까지 기다리는 루틴
         * @param cameraRemoveListener 카메라 삭제를 담당하는 notifier
         */
        IEnumerator waitCameraRemoveAndRender(int seq, Subject<Unit> cameraRemoveListener)
        {
            var cameraRemoveListenerReplay = cameraRemoveListener.FirstOrDefault().Replay();
            cameraRemoveListenerReplay.Connect();
            yield return cameraRemoveListenerReplay.StartAsCoroutine();
            // With a single media no pre-render callback is passed, so renderAsCallback starts
            // playback directly.
            this.renderAfterCameraRemove(seq, MediaDataUtil.getMediaListCount() == 1 ? null : preRenderCallback);
            // Cleared only after renderManager has returned, which reopens per-frame switching in
            // UpdateDataPlay.
            this.isNextMediaRendering = false;
        }
        
        void renderAfterCameraRemove(int seq, RenderDelegate.PreRenderCallback preRenderCallback)
        {
            this.renderManager(seq, afterReadyStartCallback, preRenderCallback);
            // Asks Unity to unload assets that nothing references any more, once the switch is
            // done.
            Resources.UnloadUnusedAssets();
        }

        IEnumerator playCalibration(Subject<Unit> renderListener)
        {
            // Polls every 0.5 s; renderListener is signalled in both branches, so the first render
            // always follows.
            var isCalibrationStarted = calibrationClient.startCalibration();
            if (isCalibrationStarted)
            {
                while (calibrationClient.isDoingCalibration())
                {
                    yield return new WaitForSeconds(.5f);
                }
                renderListener.OnNext(Unit.Default);
            }
            else
            {
                renderListener.OnNext(Unit.Default);
            }
        }

        /**
         * initialize Media board
         */
        public void initializeMediaBoard() 
        {
            // Resets the playback clock and counters for a new run, then prepares media 0 with no
            // callbacks. The board is loaded and parked, but nothing renders until
            // checkUseCalibration. Board rotation counters are not reset.
            this.mediaPlayDuration = 0;
            this.mediaTimeSpan = 0;
            this.mediaSeq = 0;
            this.gazePointSeq = 0;
            this.beforeMediaPlayDuration = 0;
            this.currMediaPlayDuration = 0;
            this.playbackSpeed = 1;
            // Empty types make accumulateMediaTimeSpan add nothing until playAfterReady sets a
            // real one.
            this.playingMediaType = "";
            this.waitingMediaType = "";
            this.timer.Stop();
            this.timer.Reset();
            
            preRenderManager(0);
        }

        public void adjustVideoTime()
        {
            // Jumps the playing time to the end of the current media, so the next UpdateDataPlay
            // frame moves on to the next media.
            this.mediaPlayDuration = this.mediaTimeSpan;
        }

        //-------------------------------------------------------------------------------------
        // Util
        //-------------------------------------------------------------------------------------
        /**
         * 실험 종료 함수. 동영상,이미지 관계없이 수행시킨다.
         */
        private void endExperiment()
        {
            // Stops playback and moves saving to Flush: gaze samples keep being saved until one
            // lies past the total media time, and then the data is flushed.
            SentryManager.AddClassName(name).AddMethodName("endExperiment").AddMessage("Start").AddBreadcrumb();

            this.pauseAfterReady();
            this.saveStatus = DataSaveStatus.Flush;
            ViewStatusStore.Instance.setStatus(ViewStatus.EndExperiment);
            this.timer.Stop();
            // After this, currMediaSeq reports 0.
            this.mediaSeq = 0;
            this.dataPlayViewManager.viewChangeToResultTransferView();
            experimentManager.setPlayAndPauseButtonDeactivate();
        }
        /**
         * 보드를 종료하는 함수
         */
        private void closeManager(GameObject board, int count)
        {
            // count는 몇번째 미디어
            var sceneType = MediaDataUtil.getMedia(count).sceneType;
            // Scene and media type come from media count; callers pass seq - 1, the media the
            // board was showing.
            var mediaType = MediaDataUtil.getMedia(count).mediaType;

            SentryManager.AddClassName(name).AddMethodName("close " + sceneType + mediaType).AddMessage("Start").AddBreadcrumb();

            this.closeBoard(sceneType, mediaType, board);
        }
        /**
         * startTime in Unix time ( timestamp )
         */
        private void setStartTime()
        {
            // startTime is now in Unix milliseconds minus mediaPlayDuration, rounded up. E.g. now
            // 1,000,000 with 2,500 already played gives 997,500, so a sample at 1,000,100 maps to
            // 2,600 in calculateGazeTime and paused time is not counted.
            var dt = new DateTime(1970, 1, 1);
            var span = (DateTime.UtcNow - dt);

            startTime = Math.Ceiling(span.TotalMilliseconds - this.mediaPlayDuration);

            SentryManager.AddClassName(name).
                AddMethodName("setStartTime").
                AddMessage("startTime:" + startTime).
                AddBreadcrumb();
        }
        
        /**
         * 실험을 잠시 중단하는 함수
         */
        public void experimentPause(string reason = null)
        {
            // The switch uses the raw reason, so null falls to the default Pause; r only feeds the
            // log.
            var r = reason ?? "pause";
            SentryManager.AddClassName(name).
                AddMethodName("experimentPause").
                AddMessage("reason:" + r).
                AddBreadcrumb();
            
            switch (reason)
            {
                case "eyeTracking":
                    ViewStatusStore.Instance.setStatus(ViewStatus.Pause_eyeTrackingError);
                    break;
                case "cameraStream":
                    ViewStatusStore.Instance.setStatus(ViewStatus.Pause_cameraStreamError);
                    break;
                case "vrHmd":
                    ViewStatusStore.Instance.setStatus(ViewStatus.Pause_vrHmdError);
                    break;
                default:
                    ViewStatusStore.Instance.setStatus(ViewStatus.Pause);
                    break;
            }
            saveStatus = DataSaveStatus.Stop;
            experimentManager.setPlayAndPauseButtonPause();
            // A pending recoverTime rewinds the playing time. For a video the player and both
            // clock readings are set to it as well, so the next frame adds no jump.
            if (!recoverTime.Equals(0))
            {
                mediaPlayDuration = recoverTime;
            }

            if (this.playingMediaType == MediaType.image.ToString())
            {
                this.timer.Stop();
            }
            else if (this.playingMediaType == MediaType.video.ToString() && RenderBoardStore.Instance.getPlayingBoard() != null)
            {
                this.dataPlayViewManager.videoPause(RenderBoardStore.Instance.getPlayingBoard());
                if (!recoverTime.Equals(0))
                {
                    UnityEngine.Debug.Log("이거뜨면 확인바람");
                    this.dataPlayViewManager.setVideoTime(RenderBoardStore.Instance.getPlayingBoard(), recoverTime);
                    this.beforeMediaPlayDuration = recoverTime;
                    this.currMediaPlayDuration = recoverTime;
                }
            }

            // Cleared so that a recovery applies at most once.
            recoverTime = 0f;
        }

        /**
         * 실험을 잠시 중단한 시점에서 다시 재생하는 함수
         */
        public void experimentPlayFromTime()
        {
            // Resumes after experimentPause. An image restarts its stopwatch from zero while
            // mediaPlayDuration keeps its value, so the image still ends when the total reaches
            // mediaTimeSpan; a video just resumes. startTime is then back-dated again, so the
            // pause is not counted in gaze times.
            SentryManager.AddClassName(name).
                AddMethodName("experimentPlayFromTime").
                AddMessage("Start mediaPlayDuration:" + mediaPlayDuration).
                AddBreadcrumb();
            experimentManager.setPlayAndPauseButtonPlay();

            // Play video or Image
            if (this.playingMediaType == "image")
            {
                // mediaPlayDuration 이 0이 아님 여기서 뜬다면 버그임. 이미지는 중간이 없음
                this.timer.Stop();
                this.timer.Reset();
                this.beforeMediaPlayDuration = 0;
                this.currMediaPlayDuration = 0;
                this.timer.Start();
            }else if (this.playingMediaType == "video")
            {
                this.dataPlayViewManager.videoPlay(RenderBoardStore.Instance.getPlayingBoard());
            }
            
            setStartTime();
            ViewStatusStore.Instance.setStatus(ViewStatus.Play);
            this.saveStatus = DataSaveStatus.Save;
        }

        /**
         * 현재 재생중인 menu index를 알려주는 함수
         */
        public int currMediaSeq()
        {
            // Clamped to the last index, e.g. 4 media and mediaSeq 5 give 3.
            return Mathf.Min(this.mediaSeq, MediaDataUtil.getMediaListCount() - 1);
        }

        /**
         * 다음에 재생할 menu index를 알려주는 함수
         */
        public int nextMediaSeq()
        {
            // Also clamped, e.g. 4 media and mediaSeq 3 give 3 again.
            return Mathf.Min(this.mediaSeq + 1, MediaDataUtil.getMediaListCount() - 1);
        }

        /**
         * 이전에 재생한 menu index를 알려주는 함수
         */
        public int previousMediaSeq()
        {
            // Never below 0.
            return Mathf.Max(this.mediaSeq - 1, 0);
        }

        private void AwakeDeclareMonoBehavior()
        {
            // component 가져오기
            this.dataPlayViewManager = this.findGameObject<DataPlayViewManager>();
            // component 가져오기
            this.experimentManager = this.findGameObject<ExperimentManager>();
            // component 가져오기
            this.uvCalculator = this.findGameObject<UVCalculator>();
            // component 가져오기
            this.drawManager = this.findGameObject<DrawManager>();
            // component 가져오기
            this.cameraPrefab = this.findGameObject<CameraPrefab>();
        }

        /// <summary>
        /// Picks the one-eye or two-eye calibration client, save manager and gaze receiver whenever
        /// the store's change flag is set; these three fields are assigned only here.
        /// </summary>
        private void UpdateDeclareAccordingToEyeType()
        {
            if (EyeDataStore.Instance.eyeTypeChangeFlag)
            {
                if (EyeDataStore.Instance.isOneEye())
                {
                    calibrationClient = this.findGameObject<OneEyeCalibrationClient>();
                    this.dataSaveManager = this.findGameObject<OneEyeDataSaveManager>();
                    this.winGazeReceiver = this.findGameObject<WinGazeReceiverOneEye>();
                }
                else if (EyeDataStore.Instance.isTwoEyes())
                {
                    calibrationClient = this.findGameObject<TwoEyesCalibrationClient>();
                    this.dataSaveManager = this.findGameObject<TwoEyesDataSaveManager>();
                    this.winGazeReceiver = this.findGameObject<WinGazeReceiverTwoEyes>();
                }
            }
        }

        public void saveTwoEyesGazeInput(Vector2 leftGaze, Vector2 rightGaze, GazeInput info)
        {
            // Handles one gaze sample per saveStatus. In Save it is stored only if its time is at
            // least 0 and below mediaTimeSpan, the end of the current media, and each stored
            // sample advances gazePointSeq. In Flush every sample is stored until one falls past
            // the total time of all media, which stops saving and flushes. Stop ignores it.
            var timegap = this.calculateGazeTime(info.time);
            
            if (saveStatus == DataSaveStatus.Save)
            {
                var saveFoundData = getTwoEyesSaveData(leftGaze, rightGaze, info);
                if (timegap >= 0 && timegap < this.mediaTimeSpan)
                {
                    this.dataSaveManager.save(saveFoundData);
                    gazePointSeq++;
                }
                // One queued entry is dropped for each sample handled while saving.
                if (foundFailStore.Count > 0)
                {
                    foundFailStore.Dequeue();
                }
            }else if (saveStatus == DataSaveStatus.Flush)
            {
                if (isGazeTimeExceedTotalTime(timegap))
                {
                    winGazeReceiver.callListDebug();
                    saveStatus = DataSaveStatus.Stop;
                    this.dataSaveManager.flush();
                }
                else
                {
                    var saveFoundDataMore = getTwoEyesSaveData(leftGaze, rightGaze, info);
                    this.dataSaveManager.save(saveFoundDataMore);
                    gazePointSeq++;
                }
            }
        }

        /// <summary>
        /// Same as the two-eye version: while saving, a sample is stored only if its time lies
        /// within the current media.
        /// </summary>
        public void saveOneEyeGazeInput(Vector2 gaze, GazeInput info)
        {
            var timegap = this.calculateGazeTime(info.time);
            
            if (saveStatus == DataSaveStatus.Save)
            {
                var saveFoundData = getOneEyeSaveData(gaze, info);
                if (timegap >= 0 && timegap < this.mediaTimeSpan)
                {
                    this.dataSaveManager.save(saveFoundData);
                    gazePointSeq++;
                }
                if (foundFailStore.Count > 0)
                {
                    foundFailStore.Dequeue();
                }
            }else if (saveStatus == DataSaveStatus.Flush)
            {
                // Same end-of-experiment handling as the two-eye version, without the receiver's
                // debug call.
                if (isGazeTimeExceedTotalTime(timegap))
                {
                    saveStatus = DataSaveStatus.Stop;
                    this.dataSaveManager.flush();
                }
                else
                {
                    var saveFoundDataMore = getOneEyeSaveData(gaze, info);
                    this.dataSaveManager.save(saveFoundDataMore);
                    gazePointSeq++;
                }
            }
        }

        private SaveData getTwoEyesSaveData(Vector2 leftGaze, Vector2 rightGaze, GazeInput info)
        {
            // Builds one record: both gaze points with their UVs, the current gazePointSeq, the
            // time relative to startTime and the id of the media playing at that time.
            var leftUV = this.uvCalculator.getUV(leftGaze);
            var rightUV = this.uvCalculator.getUV(rightGaze);

            var gazeTime = calculateGazeTime(info.time);

            var sceneId = getSceneIdFromTime(gazeTime);
            return new SaveData(leftGaze, rightGaze, leftUV, rightUV, this.gazePointSeq, gazeTime, sceneId, info);
        }
        
        private SaveData getOneEyeSaveData(Vector2 gaze, GazeInput info)
        {
            var uv = this.uvCalculator.getUV(gaze);

            var gazeTime = calculateGazeTime(info.time);

            var sceneId = getSceneIdFromTime(gazeTime);
            return new SaveData(gaze, uv, this.gazePointSeq, gazeTime, sceneId, info);
        }
        
        private string getSceneIdFromTime(double gazeTime)
        {
            // Walks the media as consecutive time windows and returns the id of the first window
            // that holds the time. Bounds are inclusive, so with times 5000 and 3000, 5000 gives
            // the first id and 6000 the second. A time outside every window gets the last media's
            // id, and an empty list gives an empty string.
            string ret = "";
            var nGazeTime = (float)gazeTime;
            var nMinTime = 0f;
            var nMaxTime = 0f;

            for (int nIndex = 0; nIndex < MediaDataUtil.getMediaListCount(); nIndex++)
            {
                nMaxTime += MediaDataUtil.getMedia(nIndex).time;
                ret = MediaDataUtil.getMedia(nIndex).sceneId;

                if (nGazeTime >= nMinTime && nGazeTime <= nMaxTime)
                {
                    break;
                }
                nMinTime += MediaDataUtil.getMedia(nIndex).time;
            }

            return ret;
        }

        /**
         * 눈응시 찾은 시간 - (실험 시작 시간 + 하드웨어 레이턴시) = (실제 시선 응시시간)
         */
        private double calculateGazeTime(double frame_time)
        {
            // Negative when the sample predates startTime; the Save path drops such samples.
            return frame_time - this.startTime - this.fixedHardwareLatency;
        }
        
        private bool isGazeTimeExceedTotalTime(double gazeTime)
        {
            // Total of all media times, summed on every call; the strict comparison means a sample
            // exactly at the total is still saved.
            var totalPlayTime = 0f;
            for (int nIndex = 0; nIndex < MediaDataUtil.getMediaListCount(); nIndex++)
            {
                totalPlayTime += MediaDataUtil.getMedia(nIndex).time;
            }
            
            return (gazeTime > totalPlayTime);
        }

        /**
        * FIXED
        */
       private void prepareFixedImage(int mediaSeq, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
       {
           // An image board is ready once its texture is drawn, so the continuation runs right
           // here.
           SentryManager.AddClassName(name).
               AddMethodName("prepareFixedImage").
               AddMessage("Start count:" + mediaSeq).
               AddBreadcrumb();
           
            RenderBoardStore.Instance.setWaitingBoard(getWillPreparedFixedImageBoard());
            // Activated but kept outside the camera until renderManager promotes and repositions
            // it.
            RenderBoardStore.Instance.setActiveWaitingBoard(true);
            RenderBoardStore.Instance.setWaitingBoardLocalPosition(OUTSIDE_OF_CAMERA);
            // Prepare MediaBoard contents
            this.dataPlayViewManager.drawFixedImageAtBoard(mediaSeq, RenderBoardStore.Instance.getWaitingBoard());

            // 데이터 플레이 매니져의 renderer를 콜백으로 부른다.
            if (renderCallback != null)
            {
                renderCallback(mediaSeq, afterReadyCallback, preRenderCallback);
            }
            else
            {
                afterReadyCallback?.Invoke();
            }
        }
       
        private void prepareFixedVideo(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            // Video loading finishes later, so the continuation and sequence are handed to
            // videoPrepareWatcher before drawing starts, and setVideoPrepared runs them. Each new
            // video prepare overwrites the watcher's stored state.
            SentryManager.AddClassName(name).
                AddMethodName("prepareFixedVideo").
                AddMessage("Start count:" + count).
                AddBreadcrumb();
            
            RenderBoardStore.Instance.setWaitingBoard(getWillPreparedFixedVideoBoard());
            RenderBoardStore.Instance.setActiveWaitingBoard(true);
            RenderBoardStore.Instance.setWaitingBoardLocalPosition(OUTSIDE_OF_CAMERA);

            videoPrepareWatcher.setAfterReadyCallback(afterReadyCallback);
            videoPrepareWatcher.setRenderCallback(renderCallback);
            videoPrepareWatcher.setPreRenderCallback(preRenderCallback);
            videoPrepareWatcher.setCount(count);
            
            // Prepare MediaBoard contents
            this.dataPlayViewManager.drawFixedVideoAtBoard(count, RenderBoardStore.Instance.getWaitingBoard());
        }
        
        /**
        * VR
        */
       private void prepareVrImage(int mediaSeq, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
       {
           // Same flow as prepareFixedImage, using the vr image board rotation.
           SentryManager.AddClassName(name).
               AddMethodName("prepareVrImage").
               AddMessage("Start count:" + mediaSeq).
               AddBreadcrumb();
           
            RenderBoardStore.Instance.setWaitingBoard(getWillPreparedVrImageBoard());
            RenderBoardStore.Instance.setActiveWaitingBoard(true);
            RenderBoardStore.Instance.setWaitingBoardLocalPosition(OUTSIDE_OF_CAMERA);
            // Prepare MediaBoard contents
            this.dataPlayViewManager.drawVrImageAtBoard(mediaSeq, RenderBoardStore.Instance.getWaitingBoard());

            if (renderCallback != null)
            {
                renderCallback(mediaSeq, afterReadyCallback, preRenderCallback);
            }
            else
            {
                afterReadyCallback?.Invoke();
            }
        }
        
        private void prepareVrVideo(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
        {
            // Same flow as prepareFixedVideo, using the vr video board rotation.
            SentryManager.AddClassName(name).
                AddMethodName("prepareVrVideo").
                AddMessage("Start count:" + count).
                AddBreadcrumb();
            
            RenderBoardStore.Instance.setWaitingBoard(getWillPreparedVrVideoBoard());
            RenderBoardStore.Instance.setActiveWaitingBoard(true);
            RenderBoardStore.Instance.setWaitingBoardLocalPosition(OUTSIDE_OF_CAMERA);

            videoPrepareWatcher.setAfterReadyCallback(afterReadyCallback);
            videoPrepareWatcher.setRenderCallback(renderCallback);
            videoPrepareWatcher.setPreRenderCallback(preRenderCallback);
            videoPrepareWatcher.setCount(count);
            
            // Prepare MediaBoard contents
            this.dataPlayViewManager.drawVrVideoAtBoard(count, RenderBoardStore.Instance.getWaitingBoard());
        }
        
        /**
        * SPHERE
        */
       private void prepareSphereImage(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
       {
           // Same flow as prepareFixedImage, using the sphere image board rotation.
           SentryManager.AddClassName(name).AddMethodName("prepareSphereImage").AddMessage("Start count:" + count).AddBreadcrumb();
           
           RenderBoardStore.Instance.setWaitingBoard(getWillPreparedSphereImageBoard());
           RenderBoardStore.Instance.setActiveWaitingBoard(true);
           RenderBoardStore.Instance.setWaitingBoardLocalPosition(OUTSIDE_OF_CAMERA);
           
           // Prepare MediaBoard contents
           this.dataPlayViewManager.drawSphereImageAtBoard(count, RenderBoardStore.Instance.getWaitingBoard());

           if (renderCallback != null)
           {
               renderCallback(count, afterReadyCallback, preRenderCallback);
           }
           else
           {
               afterReadyCallback?.Invoke();
           }
       }
       
       private void prepareSphereVideo(int count, RenderDelegate.AfterReadyCallback afterReadyCallback = null, RenderDelegate.RenderCallback renderCallback = null, RenderDelegate.PreRenderCallback preRenderCallback = null)
       {
           // Same flow as prepareFixedVideo, using the sphere video board rotation.
           SentryManager.AddClassName(name).AddMethodName("prepareSphereVideo").AddMessage("Start count:" + count).AddBreadcrumb();
           
           RenderBoardStore.Instance.setWaitingBoard(getWillPreparedSphereVideoBoard());
           RenderBoardStore.Instance.setActiveWaitingBoard(true);
           RenderBoardStore.Instance.setWaitingBoardLocalPosition(OUTSIDE_OF_CAMERA);

           videoPrepareWatcher.setAfterReadyCallback(afterReadyCallback);
           videoPrepareWatcher.setRenderCallback(renderCallback);
           videoPrepareWatcher.setPreRenderCallback(preRenderCallback);
           videoPrepareWatcher.setCount(count);
            
            // Prepare MediaBoard contents
           this.dataPlayViewManager.drawSphereVideoAtBoard(count, RenderBoardStore.Instance.getWaitingBoard());
       }

       private void StartVideoPrepareWatcher()
       {
           // Replaces any watcher assigned to the public field with a fresh one whose count is -1.
           videoPrepareWatcher = new VideoPrepareWatcher();
       }

       /// <summary>
       /// Holds the continuation for one video being prepared; count is the media sequence it
       /// belongs to, and -1 means nothing is pending.
       /// </summary>
       public class VideoPrepareWatcher
        {
            private RenderDelegate.AfterReadyCallback afterReadyCallback;
            private RenderDelegate.RenderCallback renderCallback;
            private RenderDelegate.PreRenderCallback preRenderCallback;

            private int count;
            
            public VideoPrepareWatcher()
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddMessage("initialize").AddBreadcrumb();
                this.count = -1;
            }

            public void setAfterReadyCallback(RenderDelegate.AfterReadyCallback afterReadyCallback)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddCategory("setAfterReadyCallback").AddMessage("preRenderCallback").AddBreadcrumb();
                this.afterReadyCallback = afterReadyCallback;    
            }

            public void setRenderCallback(RenderDelegate.RenderCallback renderCallback)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddCategory("setRenderCallback").AddMessage("renderCallback").AddBreadcrumb();
                this.renderCallback = renderCallback;    
            }

            public void setPreRenderCallback(RenderDelegate.PreRenderCallback preRenderCallback)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddCategory("setPreRenderCallback").AddMessage("preRenderCallback").AddBreadcrumb();
                this.preRenderCallback = preRenderCallback;    
            }

            public void setCount(int count)
            {
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddCategory("setCount").AddMessage("count:" + count).AddBreadcrumb();
                this.count = count;
            }
            
            public void setVideoPrepared()
            {
                // renderCallback takes precedence and receives the stored count; otherwise
                // afterReadyCallback runs. With neither, as after initializeMediaBoard, only count
                // is reset. A count of -1 is reported, but the callback still runs.
                if (renderCallback != null)
                {
                    if (count == -1)
                    {
                        SentryManager.sendError("[DataPlayManager][VideoPrepareWatcher][setVideoPrepared] count == -1");
                    }

                    SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddCategory("setVideoPrepared").AddMessage("count:" + count + " done, call renderCallback").AddBreadcrumb();
                    renderCallback(count, afterReadyCallback, preRenderCallback);
                }
                else if (afterReadyCallback != null)
                {
                    SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddCategory("setVideoPrepared").AddMessage("count:" + count + " done, call afterReadyCallback").AddBreadcrumb();
                    afterReadyCallback();
                }
                
                this.count = -1;
                SentryManager.AddClassName("DataPlayManager").AddMethodName("VideoPrepareWatcher").AddCategory("setVideoPrepared").AddMessage("count reset to -1 correctly").AddBreadcrumb();
            }
        }
    }
}
