/*
 * Drives a researcher-settings status panel. It subscribes to shared stores (view status, per-eye
 * gaze streaming, eye-found flags and FPS text) and turns each change into mainThreadNotify calls
 * that recolor and relabel a status button and its external twin. It also polls a draw-point text
 * every frame, maps it to a DrawingGazeStatus for DrawingGazeStatusStore, and shows a short label
 * on the external button. Six export toggles each add or remove one external button from
 * externalAppearBtnList; the remove button hides or shows that list as a group and fades in and
 * out as the pointer enters or leaves the group. Setup is split between Awake and Start, and every
 * subscription made with AddTo ends when the GameObject is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System.Collections.Generic;
using PublicScripts.Store;

namespace PublicScripts {
    /// <summary>
    /// Every visual change goes through the inherited mainThreadNotify, named by a string command
    /// plus a target button and, where needed, text, a sprite, the button list or a visibility
    /// flag.
    /// </summary>
    public class AppStatusVM : ViewModel {

        // ====== Data ======
        public UnityEngine.UI.Button leftEyeTrackingStatusBtn;
        public UnityEngine.UI.Button rightEyeTrackingStatusBtn;
        public UnityEngine.UI.Button leftGazeStreamingStatusBtn;
        public UnityEngine.UI.Button rightGazeStreamingStatusBtn;
        /// <summary>
        /// Read every frame. The first Text found by GetComponentInChildren supplies the draw-point
        /// status, and a frame is skipped when there is no such Text.
        /// </summary>
        public GameObject drawPointContent;
        public UnityEngine.UI.Button appStatusBtn;

        /// <summary>
        /// Loaded in Start by initExportUseSprite. The check marks an export as on, the dash marks
        /// it as off or the group as hidden, and the X marks the group as shown.
        /// </summary>
        private Sprite roundCheckIcon;
        private Sprite roundDashIcon;
        private Sprite roundXIcon;

        /// <summary>
        /// Each export button shows a check while its flag is true and a dash while it is false.
        /// </summary>
        public UnityEngine.UI.Button leftGazeStreamingExportBtn;
        public UnityEngine.UI.Button rightGazeStreamingExportBtn;
        public UnityEngine.UI.Button leftEyeTrackingExportBtn;
        public UnityEngine.UI.Button rightEyeTrackingExportBtn;
        public UnityEngine.UI.Button drawPointExportBtn;
        public UnityEngine.UI.Button appStatusExportBtn;

        /// <summary>
        /// Export toggles flipped by the click handlers below. A BoolReactiveProperty emits its
        /// current value to each new subscriber and afterwards only on a change. So each flag
        /// starts with one false emission, and every click emits exactly once.
        /// </summary>
        public UniRx.ReactiveProperty<bool> leftGazeStreamingBtnExportFlag = new BoolReactiveProperty(false);
        public UniRx.ReactiveProperty<bool> rightGazeStreamingBtnExportFlag = new BoolReactiveProperty(false);
        public UniRx.ReactiveProperty<bool> leftEyeTrackingBtnExportFlag = new BoolReactiveProperty(false);
        public UniRx.ReactiveProperty<bool> rightEyeTrackingBtnExportFlag = new BoolReactiveProperty(false);
        public UniRx.ReactiveProperty<bool> drawPointBtnExportFlag = new BoolReactiveProperty(false);
        public UniRx.ReactiveProperty<bool> appStatusBtnExportFlag = new BoolReactiveProperty(false);

        /// <summary>
        /// External copies of the status buttons. Each is visible only while its export flag is
        /// true and the group is not hidden, and it gets the same color changes as its in-panel
        /// twin.
        /// </summary>
        public UnityEngine.UI.Button leftGazeStreamingStatusExternalBtn;
        public UnityEngine.UI.Button rightGazeStreamingStatusExternalBtn;
        public UnityEngine.UI.Button leftEyeTrackingStatusExternalBtn;
        public UnityEngine.UI.Button rightEyeTrackingStatusExternalBtn;
        public UnityEngine.UI.Button drawPointStatusExternalBtn;
        public UnityEngine.UI.Button appStatusExternalBtn;

        /// <summary>
        /// Toggles the visibility of the whole external group. Its icon is X while the group is
        /// shown and a dash while it is hidden.
        /// </summary>
        public UnityEngine.UI.Button externalGroupRemoveBtn;

        public GameObject externalButtonGroup;
        /// <summary>
        /// Fetched in Awake so that mouseHoverFlag can be reached when Start subscribes to it.
        /// </summary>
        private ExternalAppStatusBtnGroup externalAppStatusBtnGroup;
        /// <summary>
        /// External buttons whose export flag is on, kept in the order they were turned on. This
        /// same list is passed to every positioning and activation notification.
        /// </summary>
        private List<UnityEngine.UI.Button> externalAppearBtnList = new List<UnityEngine.UI.Button>();
        /// <summary>
        /// True while the group is meant to be visible. Any change to an export toggle sets it back
        /// to true.
        /// </summary>
        private bool externalBtnAppearFlag = true;
        /// <summary>
        /// The remove button's running fade; a new fade stops it, so the latest one alone sets
        /// the alpha and the button's activity.
        /// </summary>
        private System.IDisposable removeBtnFade;

        /// <summary>
        /// initGameObject must run here because a Start subscription dereferences
        /// externalAppStatusBtnGroup. The gaze-streaming observers are also created here, earlier
        /// than the other store observers.
        /// </summary>
        private void Awake() {
            initGameObject();
            initObserverGazeStreamingOnRx();
        }

        /// <summary>
        /// initExportUseSprite must come before the export flag observers. Each flag's false branch
        /// runs at subscription and passes roundDashIcon to setBtnNeutralDash, so loading the
        /// sprites later would pass null icons. Those first calls also send position and show
        /// notifications for a list that is still empty.
        /// </summary>
        void Start() {
            initObserverViewChangeOnRx();
            initObserverEyeTrackingStatusOnRx();
            initObserverDrawPointContentOnRx();
            initObserverEyeTrackingFpsOnRx();
            initObserverMouseHoverInAndOutExternalBtnArea();
            initExportUseSprite();
            initObserverGazeStreamingBtnExportFlag();
            initObserverLeftEyeTrackingBtnExportFlag();
            initObserverRightEyeTrackingBtnExportFlag();
            initObserverDrawPointBtnExportFlag();
            initObserverAppStatusBtnExportFlag();
        }

        /// <summary>
        /// isErrorView splits each view status into error and non-error, and appStatusBtn and its
        /// external twin turn red or blue to match. A third subscription writes the status name on
        /// both buttons, so the label updates on every status whatever the color.
        /// </summary>
        private void initObserverViewChangeOnRx() {
            Singleton<ViewStatusStore>.Instance.status
                .Where(s => !isErrorView(s)) //View가 Error View가 아닌 상태
                .ObserveOnMainThread()
                .Subscribe((ViewStatus status) => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", appStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", appStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", appStatusExternalBtn);
                })
                .AddTo(gameObject);

            Singleton<ViewStatusStore>.Instance.status
                .Where(view => isErrorView(view)) //View가 Error View인 경우
                .ObserveOnMainThread()
                .Subscribe((ViewStatus status) => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", appStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", appStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", appStatusExternalBtn);
                })
                .AddTo(gameObject);

            // For example, ViewStatus.LowFPS turns both buttons red and shows the text "LowFPS",
            // the name that ToString gives the enum value.
            Singleton<ViewStatusStore>.Instance.status
                .ObserveOnMainThread()
                .Subscribe((ViewStatus status) => {
                    mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", appStatusBtn, status.ToString());
                    mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", appStatusExternalBtn, status.ToString());
                })
                .AddTo(gameObject);
        }

        /// <summary>
        /// True for exactly five statuses: LowFPS, CalibrationStartFail and the three Pause_
        /// errors. Every other status counts as normal and turns the buttons blue.
        /// </summary>
        private bool isErrorView(ViewStatus view) {
            return
                view.Equals(ViewStatus.LowFPS) ||
                view.Equals(ViewStatus.CalibrationStartFail) ||
                view.Equals(ViewStatus.Pause_cameraStreamError) ||
                view.Equals(ViewStatus.Pause_eyeTrackingError) ||
                view.Equals(ViewStatus.Pause_vrHmdError);
        }

        /// <summary>
        /// Builds three chains per eye on the same source, each with its own DistinctUntilChanged,
        /// so a repeated equal flag causes no repaint. One chain writes ON or OFF. The other two
        /// split true from false, paint blue or red, and copy the state into the store's eye-found
        /// flag.
        /// </summary>
        private void initObserverGazeStreamingOnRx() {
            var leftGazeStreamingAsObservable = Singleton<GazePluginClientStore>.Instance.leftGazeStramingAsObservable();
            var rightGazeStreamingAsObservable = Singleton<GazePluginClientStore>.Instance.rightGazeStramingAsObservable();

            //Left Eye Gaze Streaming Status Changed
            leftGazeStreamingAsObservable
                .DistinctUntilChanged()
                .Select(flag => getGazeStreamingBtnMsg(flag))
                .Subscribe(msg => {
                    mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", leftGazeStreamingStatusBtn, msg);
                })
                .AddTo(gameObject);

            leftGazeStreamingAsObservable
                .DistinctUntilChanged()
                .Where(flag => flag)
                .Subscribe(flag => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", leftGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", leftGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", leftGazeStreamingStatusExternalBtn);

                    Singleton<GazePluginClientStore>.Instance.leftEyeFoundFlag.Value = true; //단, ReconnectCheck 기능에 의해서 다시 부정확한 값을 가질 수 있다.
                })
                .AddTo(gameObject);

            leftGazeStreamingAsObservable
                .DistinctUntilChanged()
                .Where(flag => !flag)
                .Subscribe(flag => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", leftGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", leftGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", leftGazeStreamingStatusExternalBtn);

                    // Streaming turning off clears the left eye-found flag in the shared store,
                    // the counterpart of setting it when streaming turns on.
                    Singleton<GazePluginClientStore>.Instance.leftEyeFoundFlag.Value = false;
                })
                .AddTo(gameObject);

            //Right Eye Gaze Streaming Status Changed
            rightGazeStreamingAsObservable
                .DistinctUntilChanged()
                .Select(flag => getGazeStreamingBtnMsg(flag))
                .Subscribe(msg => {
                    mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", rightGazeStreamingStatusBtn, msg);
                })
                .AddTo(gameObject);

            rightGazeStreamingAsObservable
                .DistinctUntilChanged()
                .Where(flag => flag)
                .Subscribe(flag => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", rightGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", rightGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", rightGazeStreamingStatusExternalBtn);

                    Singleton<GazePluginClientStore>.Instance.rightEyeFoundFlag.Value = true; //단, ReconnectCheck 기능에 의해서 다시 부정확한 값을 가질 수 있다.
                })
                .AddTo(gameObject);

            rightGazeStreamingAsObservable
                .DistinctUntilChanged()
                .Where(flag => !flag)
                .Subscribe(flag => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", rightGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", rightGazeStreamingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", rightGazeStreamingStatusExternalBtn);

                    Singleton<GazePluginClientStore>.Instance.rightEyeFoundFlag.Value = false;
                })
                .AddTo(gameObject);
        }

        /// <summary>
        /// false gives "OFF" and true gives "ON"; no other text is produced.
        /// </summary>
        private string getGazeStreamingBtnMsg(bool flag) {
            if (!flag) {
                return "OFF";
            }
            else {
                return "ON";
            }
        }

        /// <summary>
        /// Same blue and red split as the streaming chains, but driven by the eye-found flags and
        /// writing no text. The eye-tracking buttons get their text from
        /// initObserverEyeTrackingFpsOnRx.
        /// </summary>
        private void initObserverEyeTrackingStatusOnRx() {
            var leftEyeFoundAsObservable = Singleton<GazePluginClientStore>.Instance.leftEyeFoundAsObservable();
            var rightEyeFoundAsObservable = Singleton<GazePluginClientStore>.Instance.rightEyeFoundAsObservable();

            //Left Eye Tracking Status
            leftEyeFoundAsObservable
                .DistinctUntilChanged()
                .Where(flag => flag)
                .Subscribe(_ => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusExternalBtn);
                })
                .AddTo(gameObject);

            leftEyeFoundAsObservable
                .DistinctUntilChanged()
                .Where(flag => !flag)
                .Subscribe(_ => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusExternalBtn);
                })
                .AddTo(gameObject);

            //Right Eye Tracking Status
            rightEyeFoundAsObservable
                .DistinctUntilChanged()
                .Where(flag => flag)
                .Subscribe(_ => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusExternalBtn);
                })
                .AddTo(gameObject);

            rightEyeFoundAsObservable
                .DistinctUntilChanged()
                .Where(flag => !flag)
                .Subscribe(_ => {
                    mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusBtn);
                    mainThreadNotify("SET_BUTTON_COLOR_RED_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusExternalBtn);
                })
                .AddTo(gameObject);
        }

        /// <summary>
        /// The FPS text has no DistinctUntilChanged, so every emission rewrites the labels. The
        /// panel button shows the bare value and the external one adds a prefix: an emission of
        /// "60" gives "60" and "L FPS : 60".
        /// </summary>
        private void initObserverEyeTrackingFpsOnRx() {
            var leftFpsText = Singleton<ReconnectCheckClientStore>.Instance.leftFpsText;
            var rightFpsText = Singleton<ReconnectCheckClientStore>.Instance.rightFpsText;

            leftFpsText.Subscribe(fps => {
                mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusBtn, fps);
                mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", leftEyeTrackingStatusExternalBtn, "L FPS : " + fps);
            }).AddTo(gameObject);

            rightFpsText.Subscribe(fps => {
                mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusBtn, fps);
                mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", rightEyeTrackingStatusExternalBtn, "R FPS : " + fps);
            }).AddTo(gameObject);
        }

        /// <summary>
        /// Two pollers read the draw-point Text on every Update. DistinctUntilChanged passes the
        /// first value and then each change, so store writes and repaints happen on text changes,
        /// not on every frame. The Where filter skips frames with no child Text before the text is
        /// read.
        /// </summary>
        private void initObserverDrawPointContentOnRx() {
            this.UpdateAsObservable()
                .Where(_ => drawPointContent.GetComponentInChildren<UnityEngine.UI.Text>() != null)
                .Select(_ => drawPointContent.GetComponentInChildren<UnityEngine.UI.Text>().text)
                .DistinctUntilChanged()
                .Select(drawPointText => convertDrawGazeStatus(drawPointText))
                .Subscribe(drawingGazeStatus => {
                    Singleton<DrawingGazeStatusStore>.Instance.setStatus(drawingGazeStatus);
                })
                .AddTo(gameObject);

            this.UpdateAsObservable()
                .Where(_ => drawPointContent.GetComponentInChildren<UnityEngine.UI.Text>() != null)
                .Select(_ => drawPointContent.GetComponentInChildren<UnityEngine.UI.Text>().text)
                .DistinctUntilChanged()
                .Select(drawPointText => convertDrawPointExportStr(drawPointText))
                .Subscribe(convertedText => {
                    mainThreadNotify("SET_TEXT_AT_BUTTON_CHILD_ON_RESEARCHER_SETTINGS", drawPointStatusExternalBtn, convertedText);
                    // "None" also covers any text convertDrawPointExportStr does not recognize. It
                    // paints the external button white with black text, while every draw mode
                    // paints it blue with white text.
                    if (convertedText.Equals("None")) {
                        mainThreadNotify("SET_BUTTON_TEXT_COLOR_BLACK_ON_RESEARCHER_SETTINGS", drawPointStatusExternalBtn);
                        mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", drawPointStatusExternalBtn);
                    }
                    else {
                        mainThreadNotify("SET_BUTTON_TEXT_COLOR_WHITE_ON_RESEARCHER_SETTINGS", drawPointStatusExternalBtn);
                        mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", drawPointStatusExternalBtn);
                    }

                })
                .AddTo(gameObject);
        }

        /// <summary>
        /// Exact, case-sensitive match against seven labels; for example "Both Gaze Only Admin"
        /// gives AdminBothGaze. Any other text is logged and falls back to None, so the store
        /// always receives a defined value.
        /// </summary>
        private DrawingGazeStatus convertDrawGazeStatus(string drawPointContentText) {
            if (drawPointContentText.Equals("None")) {
                return DrawingGazeStatus.None;
            }
            else if (drawPointContentText.Equals("Left Gaze")) {
                return DrawingGazeStatus.LeftGaze;
            }
            else if (drawPointContentText.Equals("Right Gaze")) {
                return DrawingGazeStatus.RightGaze;
            }
            else if (drawPointContentText.Equals("Both Gaze")) {
                return DrawingGazeStatus.BothGaze;
            }
            else if (drawPointContentText.Equals("Left Gaze Only Admin")) {
                return DrawingGazeStatus.AdminLeftGaze;
            }
            else if (drawPointContentText.Equals("Right Gaze Only Admin")) {
                return DrawingGazeStatus.AdminRightGaze;
            }
            else if (drawPointContentText.Equals("Both Gaze Only Admin")) {
                return DrawingGazeStatus.AdminBothGaze;
            }
            Debug.Log("Nothing suitable text : " + drawPointContentText);
            return DrawingGazeStatus.None;
        }

        /// <summary>
        /// Same mapping as convertDrawGazeStatus, but to short labels for the external button:
        /// "Right Gaze Only Admin" becomes "Right Admin". Unknown text becomes "None" without a
        /// log, which also selects the white None styling.
        /// </summary>
        private string convertDrawPointExportStr(string drawPointContentText) {
            if (drawPointContentText.Equals("None")) {
                return "None";
            }
            else if (drawPointContentText.Equals("Left Gaze")) {
                return "Left";
            }
            else if (drawPointContentText.Equals("Right Gaze")) {
                return "Right";
            }
            else if (drawPointContentText.Equals("Both Gaze")) {
                return "Both";
            }
            else if (drawPointContentText.Equals("Left Gaze Only Admin")) {
                return "Left Admin";
            }
            else if (drawPointContentText.Equals("Right Gaze Only Admin")) {
                return "Right Admin";
            }
            else if (drawPointContentText.Equals("Both Gaze Only Admin")) {
                return "Both Admin";
            }
            return "None";
        }

        /// <summary>
        /// Resources.Load finds an asset by path under a Resources folder and returns null when
        /// nothing matches, so a missing asset leaves that icon null.
        /// </summary>
        private void initExportUseSprite() {
            roundCheckIcon = Resources.Load<Sprite>("Blue UI Pack/white_check");
            roundDashIcon = Resources.Load<Sprite>("Blue UI Pack/white_minus");
            roundXIcon = Resources.Load<Sprite>("Blue UI Pack/white_x");
        }

        //==============================================
        // Export Button Event
        //==============================================
        public void onLeftGazeStreamingExportBtnClick() {
            // Each handler only flips its flag; all visual work happens in the flag observers
            // below. Because the value always changes, each click produces exactly one emission.
            leftGazeStreamingBtnExportFlag.Value = !leftGazeStreamingBtnExportFlag.Value;
        }

        public void onRightGazeStreamingExportBtnClick() {
            rightGazeStreamingBtnExportFlag.Value = !rightGazeStreamingBtnExportFlag.Value;
        }

        public void onLeftEyeTrackingExportBtnClick() {
            leftEyeTrackingBtnExportFlag.Value = !leftEyeTrackingBtnExportFlag.Value;
        }

        public void onRightEyeTrackingExportBtnClick() {
            rightEyeTrackingBtnExportFlag.Value = !rightEyeTrackingBtnExportFlag.Value;
        }

        public void onDrawPointExportBtnClick() {
            drawPointBtnExportFlag.Value = !drawPointBtnExportFlag.Value;
        }

        public void onAppStatusExportBtnClick() {
            appStatusBtnExportFlag.Value = !appStatusBtnExportFlag.Value;
        }

        //==============================================
        // Save Button Flags
        //==============================================
        private void initObserverGazeStreamingBtnExportFlag() {
            // Each flag has a true branch, which appends the external button and gives the export
            // button a check, and a false branch, which removes it and gives a dash. The property
            // emits only on change, so true and false alternate and a button is appended once
            // before it is removed again.
            leftGazeStreamingBtnExportFlag
                .Where(flag => flag)
                .Subscribe(_ => {
                    externalAppearBtnList.Add(leftGazeStreamingStatusExternalBtn);
                    setBtnPositiveCheck(leftGazeStreamingExportBtn);
                })
                .AddTo(gameObject);

            leftGazeStreamingBtnExportFlag
                .Where(flag => !flag)
                .Subscribe(_ => {
                    // The Contains guard covers the false value emitted at subscription, when the
                    // button was never added. Only a listed button is removed and deactivated
                    // here.
                    if (externalAppearBtnList.Contains(leftGazeStreamingStatusExternalBtn)) {
                        externalAppearBtnList.Remove(leftGazeStreamingStatusExternalBtn);
                        // Deactivated directly because it is no longer in the list that the next
                        // SET_ACTIVE_EXTERNAL_BUTTON_LIST call receives.
                        leftGazeStreamingStatusExternalBtn.gameObject.SetActive(false);
                    }
                    setBtnNeutralDash(leftGazeStreamingExportBtn);
                })
                .AddTo(gameObject);

            rightGazeStreamingBtnExportFlag
                .Where(flag => flag)
                .Subscribe(_ => {
                    externalAppearBtnList.Add(rightGazeStreamingStatusExternalBtn);
                    setBtnPositiveCheck(rightGazeStreamingExportBtn);
                })
                .AddTo(gameObject);

            rightGazeStreamingBtnExportFlag
                .Where(flag => !flag)
                .Subscribe(_ => {
                    if (externalAppearBtnList.Contains(rightGazeStreamingStatusExternalBtn)) {
                        externalAppearBtnList.Remove(rightGazeStreamingStatusExternalBtn);
                        rightGazeStreamingStatusExternalBtn.gameObject.SetActive(false);
                    }
                    setBtnNeutralDash(rightGazeStreamingExportBtn);
                })
                .AddTo(gameObject);
        }

        /// <summary>
        /// Same add and remove pattern as the gaze-streaming flags, for the left eye-tracking
        /// external button.
        /// </summary>
        private void initObserverLeftEyeTrackingBtnExportFlag() {
            leftEyeTrackingBtnExportFlag
                .Where(flag => flag)
                .Subscribe(_ => {
                    externalAppearBtnList.Add(leftEyeTrackingStatusExternalBtn);
                    setBtnPositiveCheck(leftEyeTrackingExportBtn);
                })
                .AddTo(gameObject);

            leftEyeTrackingBtnExportFlag
                .Where(flag => !flag)
                .Subscribe(_ => {
                    if (externalAppearBtnList.Contains(leftEyeTrackingStatusExternalBtn)) {
                        externalAppearBtnList.Remove(leftEyeTrackingStatusExternalBtn);
                        leftEyeTrackingStatusExternalBtn.gameObject.SetActive(false);
                    }
                    setBtnNeutralDash(leftEyeTrackingExportBtn);
                })
                .AddTo(gameObject);
        }

        /// <summary>
        /// Same pattern again, for the right eye-tracking external button.
        /// </summary>
        private void initObserverRightEyeTrackingBtnExportFlag() {
            rightEyeTrackingBtnExportFlag
                .Where(flag => flag)
                .Subscribe(_ => {
                    externalAppearBtnList.Add(rightEyeTrackingStatusExternalBtn);
                    setBtnPositiveCheck(rightEyeTrackingExportBtn);
                })
                .AddTo(gameObject);

            rightEyeTrackingBtnExportFlag
               .Where(flag => !flag)
               .Subscribe(_ => {
                   if (externalAppearBtnList.Contains(rightEyeTrackingStatusExternalBtn)) {
                       externalAppearBtnList.Remove(rightEyeTrackingStatusExternalBtn);
                       rightEyeTrackingStatusExternalBtn.gameObject.SetActive(false);
                   }
                   setBtnNeutralDash(rightEyeTrackingExportBtn);
               })
               .AddTo(gameObject);
        }

        /// <summary>
        /// Same pattern for the draw-point external button, whose label and color come from the
        /// draw-point poller.
        /// </summary>
        private void initObserverDrawPointBtnExportFlag() {
            drawPointBtnExportFlag
                .Where(flag => flag)
                .Subscribe(_ => {
                    externalAppearBtnList.Add(drawPointStatusExternalBtn);
                    setBtnPositiveCheck(drawPointExportBtn);
                })
                .AddTo(gameObject);

            drawPointBtnExportFlag
               .Where(flag => !flag)
               .Subscribe(_ => {
                   if (externalAppearBtnList.Contains(drawPointStatusExternalBtn)) {
                       externalAppearBtnList.Remove(drawPointStatusExternalBtn);
                       drawPointStatusExternalBtn.gameObject.SetActive(false);
                   }
                   setBtnNeutralDash(drawPointExportBtn);
               })
               .AddTo(gameObject);
        }

        /// <summary>
        /// Same pattern for the app-status external button, whose text and color follow the view
        /// status.
        /// </summary>
        private void initObserverAppStatusBtnExportFlag() {
            appStatusBtnExportFlag
                .Where(flag => flag)
                .Subscribe(_ => {
                    externalAppearBtnList.Add(appStatusExternalBtn);
                    setBtnPositiveCheck(appStatusExportBtn);
                })
                .AddTo(gameObject);

            appStatusBtnExportFlag
                .Where(flag => !flag)
                .Subscribe(_ => {
                    if (externalAppearBtnList.Contains(appStatusExternalBtn)) {
                        externalAppearBtnList.Remove(appStatusExternalBtn);
                        appStatusExternalBtn.gameObject.SetActive(false);
                    }
                    setBtnNeutralDash(appStatusExportBtn);
                })
                .AddTo(gameObject);
        }

        /// <summary>
        /// Called after the list has gained a button. It repositions and shows all listed buttons,
        /// resets the remove icon to X and marks the group visible, so turning any export on also
        /// undoes a hide made with the remove button.
        /// </summary>
        private void setBtnPositiveCheck(Button btn) {
            mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", btn);
            mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", btn, roundCheckIcon);
            mainThreadNotify("SET_EXTERNAL_BUTTON_POSITION", externalAppearBtnList);
            mainThreadNotify("SET_ACTIVE_EXTERNAL_BUTTON_LIST", externalAppearBtnList, true);
            mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", externalGroupRemoveBtn, roundXIcon);
            externalBtnAppearFlag = true;
        }

        /// <summary>
        /// Differs from setBtnPositiveCheck only in the white color and dash icon on the export
        /// button. It also re-shows the remaining list, so turning one export off reveals a hidden
        /// group too. With an empty list, the position and show notifications get no buttons.
        /// </summary>
        private void setBtnNeutralDash(Button btn) {
            mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", btn);
            mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", btn, roundDashIcon);
            mainThreadNotify("SET_EXTERNAL_BUTTON_POSITION", externalAppearBtnList);
            mainThreadNotify("SET_ACTIVE_EXTERNAL_BUTTON_LIST", externalAppearBtnList, true);
            mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", externalGroupRemoveBtn, roundXIcon);
            externalBtnAppearFlag = true;
        }

        //==============================================
        // Initialize GameObject
        //==============================================
        private void initGameObject() {
            // Gets the hover-tracking component from externalButtonGroup; Start subscribes to its
            // mouseHoverFlag.
            externalAppStatusBtnGroup = externalButtonGroup.GetComponent<ExternalAppStatusBtnGroup>();
        }

        //==============================================
        // Show Switch Button
        //==============================================
        private void onDrawPointExternalButtonClick() {

        }

        /// <summary>
        /// Switches the whole list between shown and hidden without changing which buttons it
        /// holds. For example, with two exports on, one click hides both and shows the dash, and a
        /// second click shows both again with the X.
        /// </summary>
        public void onExternalAppStatusRemoveButtonClick() {
            if (externalBtnAppearFlag) {
                externalBtnAppearFlag = false;
                mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", externalGroupRemoveBtn, roundDashIcon);
                mainThreadNotify("SET_ACTIVE_EXTERNAL_BUTTON_LIST", externalAppearBtnList, false);
            }
            else {
                externalBtnAppearFlag = true;
                mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", externalGroupRemoveBtn, roundXIcon);
                mainThreadNotify("SET_ACTIVE_EXTERNAL_BUTTON_LIST", externalAppearBtnList, true);
            }
        }

        /// <summary>
        /// Fading in needs the pointer over the group and at least one listed button, so an empty
        /// group never reveals its remove button. Fading out runs on every hover exit, even when no
        /// fade-in ran.
        /// </summary>
        private void initObserverMouseHoverInAndOutExternalBtnArea() {
            externalAppStatusBtnGroup.mouseHoverFlag
                .Where(flag => flag)
                .Where(_ => externalAppearBtnList.Count > 0)
                .Subscribe(_ => {
                    // Activated before the fade starts, because the fade only sets alpha and an
                    // earlier fade-out may have deactivated the button.
                    externalGroupRemoveBtn.gameObject.SetActive(true);
                    animFadeInAtBtn(externalGroupRemoveBtn);
                })
                .AddTo(gameObject);

            externalAppStatusBtnGroup.mouseHoverFlag
                .Where(flag => !flag)
                .Subscribe(_ => {
                    animFadeOutAtBtn(externalGroupRemoveBtn);
                })
                .AddTo(gameObject); ;
        }

        /// <summary>
        /// Counts frames, not seconds: alpha goes 1/30, 2/30, up to 30/30 over 30 Update ticks,
        /// about half a second at 60 fps. The closure captures count and post-increments it, so the
        /// first tick yields 1. Disposing removeBtnFade first stops any fade-out in progress before
        /// it can deactivate the button.
        /// </summary>
        private void animFadeInAtBtn(Button btn) {
            int count = 1;
            removeBtnFade?.Dispose();
            removeBtnFade = this.UpdateAsObservable()
                .Take(30)
                .Select(_ => count++)
                .Subscribe(c => {
                    Image img = btn.image;
                    Color originColor = img.color;
                    // Only alpha changes. RGB is copied from the current color, so a color set
                    // through a notification stays in place.
                    img.color = new Color(originColor.r, originColor.g, originColor.b, c / 30f);
                });
        }

        /// <summary>
        /// Runs 20 ticks, from alpha 20/20 down to 1/20. On the last tick (c == 1) it deactivates
        /// externalGroupRemoveBtn, so the button disappears at alpha 0.05 and never reaches 0. If a
        /// fade-in disposes this fade earlier, the button stays active.
        /// </summary>
        private void animFadeOutAtBtn(Button btn) {
            int count = 20;
            removeBtnFade?.Dispose();
            removeBtnFade = this.UpdateAsObservable()
                .Take(20)
                .Select(_ => count--)
                .Subscribe(c => {
                    Image img = btn.image;
                    Color originColor = img.color;
                    img.color = new Color(originColor.r, originColor.g, originColor.b, c / 20f);
                    if (c == 1) {
                        externalGroupRemoveBtn.gameObject.SetActive(false);
                    }
                });
        }


    }
}
