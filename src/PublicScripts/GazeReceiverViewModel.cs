using System;
using System.Collections.Generic;
using ExperimentSceneScripts.ViewModel;
using ExperimentSceneScripts.Utils;

using PublicScripts.Store;
using UniRx;
using UnityEngine;

namespace PublicScripts {
    public class GazeReceiverViewModel : ViewModel {
        private DataPlayViewModel dataPlayViewModel;

        /// <summary>
        /// 포토뷰의 조준점 위치를 결정하기 위해 사용되는 변수.
        /// 양안을 사용할 경우 양안의 평균을 사용한다.
        /// </summary>
        private Vector2 gazePosition;

        /// <summary>
        /// 양안을 사용할 경우 left gazeInput 값이 있으면 설정한다.
        /// </summary>
        private Vector2 leftGazePosition;
        /// <summary>
        /// 양안을 사용할 경우 right gazeInput 값이 있으면 설정한다.
        /// </summary>
        private Vector2 rightGazePosition;

        /// <summary>
        /// 왼쪽 시선 정보와 오른쪽 시선 정보는 서로 비동기적으로 시선 데이터를 받아오기때문에
        /// 양안을 사용할 경우 따로 list에 저장해야 한다. 그 후 list에 왼쪽, 오른쪽 정보가 있을 경우 삭제 후 데이터셋으로 결합하는 작업을 한다.
        /// </summary>
        private List<GazeInput> leftEyeList = new List<GazeInput>();
        private List<GazeInput> rightEyeList = new List<GazeInput>();

        /// <summary>
        /// 한쪽 눈 사용할 경우 Subject 사용. 시선 정보 수집 단계에서 서브젝트로 컨트롤
        /// </summary>
        public Subject<GazeInput> gazeInputSubject = new Subject<GazeInput>();

        /// <summary>
        /// 양안 사용할 경우 Subject 사용. 시선 정보 수집 단계에서 서브젝트로 컨트롤
        /// </summary>
        public Subject<TwoGazeInput> twoGazeInputSubject = new Subject<TwoGazeInput>();

        private void Awake() {
            dataPlayViewModel = findGameObject<DataPlayViewModel>();
        }

        private void Start() {
            initObservableGazeReceiveStream();

            initObservableGazeCallbackIntoMainThread(); //observeonmainthread : 시선 정보 데이터를 분리 할 경우 구독에서 데이터를 받아오는 과정이 백그라운드 thread에서 수행되기 때문에, MainThread로 설정하는 함수.
        }

        /// <summary>
        /// Clearing both lists drops any unpaired samples, so the next pairing starts fresh on both
        /// sides.
        /// </summary>
        public void resetList() {
            leftEyeList.Clear();
            rightEyeList.Clear();
        }

        public void setGazePointPosition(Vector2 pos) {
            gazePosition = pos;
        }

        public void callListDebug() {
            Debug.Log("left eye : " + leftEyeList.Count + " , right eye : " + rightEyeList.Count);
        }

        public Vector2 getGazePosition() {
            return gazePosition;
        }

        /// <summary>
        /// 양안을 사용할 때 양안의 데이터가 모두 저장되어 있으면 작동.
        /// 시간이 비슷한 것 끼리 한 데이터 셋으로 만든다.
        /// </summary>
        private void gatherTwoEyeData() {
            if (checkLeftRightGazeDataCountZero()) {
                return;
            }

            GazeInput leftGazeInput = leftEyeList[0];
            GazeInput rightGazeInput = rightEyeList[0];

            // Both list heads are the oldest pending sample of each eye, so only the heads are
            // compared; pairing never looks past index 0.
            double minTime = MathUtils.Min(leftGazeInput.time, rightGazeInput.time);
            double maxTime = MathUtils.Max(leftGazeInput.time, rightGazeInput.time);

            // Samples count as one binocular pair when their times differ by less than 7 time
            // units, e.g. left 100 and right 106 pair, left 100 and right 107 do not.
            if (maxTime - minTime < 7) {
                // The earlier of the two samples carries the combined record, so the pair is
                // stamped with the first arrival time.
                GazeInput gazeElements = leftGazeInput.time < rightGazeInput.time ? leftGazeInput : rightGazeInput;
                gazeElements.gatherLeftRightElements(leftGazeInput, rightGazeInput);
                gazeElements.dataQuality = 1;

                twoGazeInputSubject.OnNext(new TwoGazeInput {
                    leftGaze = leftGazeInput.gaze,
                    rightGaze = rightGazeInput.gaze,
                    info = gazeElements
                });

                // Both heads are removed only after OnNext, so each pair is emitted exactly once
                // and the lists stay aligned.
                leftEyeList.RemoveAt(0);
                rightEyeList.RemoveAt(0);
            }
            else {
                // Dropping the older head and recursing keeps discarding stale samples until a
                // pair matches or one list empties; recursion depth is bounded by the list
                // lengths.
                removeMinValue(minTime);
                gatherTwoEyeData();
            }
        }

        /// <summary>
        /// 한쪽 눈 데이터를 저장할 때 사용. 
        /// </summary>
        private void gatherLeftEyeData() {
            // Caller must ensure the list is non-empty; in one-eye mode a sample is added just
            // before this call, so the list never builds up.
            GazeInput leftGazeInput = leftEyeList[0];
            leftGazeInput.dataQuality = 1;

            gazeInputSubject.OnNext(leftGazeInput);

            leftEyeList.RemoveAt(0);
        }
        private void gatherRightEyeData() {
            GazeInput rightGazeInput = rightEyeList[0];
            rightGazeInput.dataQuality = 1;

            gazeInputSubject.OnNext(rightGazeInput);

            rightEyeList.RemoveAt(0);
        }

        /// <summary>
        /// 서브젝트를 사용하는 관련 옵저버블들은 MainThread로 동작 할 수 있도록 설정하였다.
        /// </summary>
        private void initObservableGazeCallbackIntoMainThread() {
            // Subscribers run on Unity's main thread, so dataPlayViewModel calls stay off the
            // thread that emitted the sample.
            gazeInputSubject.ObserveOnMainThread().Subscribe(delegate (GazeInput gazeInput) {
                if (dataPlayViewModel == null) {
                    Debug.LogError("dataPlayViewModel is null!");
                }
                // A null dataPlayViewModel is only logged; the call below still runs and throws
                // inside the subscription.
                dataPlayViewModel.saveOneEyeGazeInput(gazeInput.gaze, gazeInput);
            });

            twoGazeInputSubject.ObserveOnMainThread().Subscribe(delegate (TwoGazeInput twoGazeInput) {
                if (dataPlayViewModel == null) {
                    Debug.LogError("dataPlayViewModel is null!");
                }
                dataPlayViewModel.saveTwoEyesGazeInput(twoGazeInput.leftGaze, twoGazeInput.rightGaze, twoGazeInput.info);
            });
        }

        /// <summary>
        /// 시선 정보 데이터를 받아올 때 좌,우 시선 정보가 서로 비동기적으로 도착하기 때문에
        /// 분리해서 list에 저장을 해야 한다. 해당 함수는 left, right 시선정보가 각각 있는지 확인하는 함수이다.
        /// </summary>
        private bool checkLeftGazeData() {
            return leftEyeList.Count != 0;
        }
        private bool checkRightGazeData() {
            return rightEyeList.Count != 0;
        }

        /// <summary>
        /// 시선 정보를 분리해서 받아왔을 때 시간이 비슷한 것 끼리 결합하여 데이터 셋을 만들어 저장리스트에 보관해야하는데, 
        /// 이 때 시간이 너무 차이가 난 데이터를 리스트에서 지워야 한다.
        /// 이 함수는 최소 시간을 기준점으로 좌,우 리스트에 시간이 기준점과 같은 데이터가 있는 지 확인 후 그 인덱스의 데이터를 삭제하는 함수이다.
        /// </summary>
        private void removeMinValue(double minTime) {
            // Exact equality is used because minTime was taken from one of these same values; if
            // both heads share the time, both are dropped.
            if (minTime.Equals(leftEyeList[0].time)) {
                leftEyeList.RemoveAt(0);
            }

            if (minTime.Equals(rightEyeList[0].time)) {
                rightEyeList.RemoveAt(0);
            }
        }

        /// <summary>
        /// 좌,우 시선 정보 리스트의 데이터 보유 여부를 확인하는 함수들
        /// 1. 양안 리스트의 데이터가 있는 지 확인
        /// 2. 양안 리스트의 데이터가 없는 지 확인
        /// </summary>
        private bool checkLeftRightGazeDataCountNonZero() {
            return leftEyeList.Count != 0 && rightEyeList.Count != 0;
        }
        private bool checkLeftRightGazeDataCountZero() {
            return leftEyeList.Count == 0 || rightEyeList.Count == 0;
        }

        /// <summary>
        /// 해당 함수는 포토뷰의 조준점을 설정하는데 사용되는 함수이다.
        /// 1. 눈 그리기 설정이 둘다 해지되어 있을 경우 : 시선 정보 조준점으로
        /// 2. 한쪽 눈 그리기 설정만 해지 되어있을 경우 : 해지된 눈의 조준점 + 그리기 설정이 되어있는 눈의 조준점의 평균
        /// 3. 양쪽 눈 그리기 설정이 되어있을 경우 : 오른쪽 눈의 조준점 + 왼쪽 눈의 조준점 / 2
        /// </summary>
        private void setGazePosition(bool isRightGaze, float x, float y) {
            Vector2 gazeTargetPosition = new Vector2(x, y);

            // If either eye's drawing flag is set, the latest sample of whichever eye arrived
            // becomes the gaze point directly, with no averaging.
            if (Singleton<DrawingGazeStatusStore>.Instance.isLeftGaze() || Singleton<DrawingGazeStatusStore>.Instance.isRightGaze()) { // 한쪽 눈에 대한 그리기가 모두 해지되어 있을 경우
                gazePosition = gazeTargetPosition;
            }
            else {
                if (isRightGaze) {
                    rightGazePosition = gazeTargetPosition;
                }
                else {
                    leftGazePosition = gazeTargetPosition;
                }

                if (Singleton<EyeDataStore>.Instance.isTwoEyes()) {
                    // The average uses the last stored value of the other eye, which stays at zero
                    // until that eye has reported once, e.g. (0,0) and (0.4,0.6) give (0.2,0.3).
                    gazePosition = (rightGazePosition + leftGazePosition) / 2;
                }
                else {
                    gazePosition = gazeTargetPosition;
                }
            }

            // The store is updated on every call so the aim point follows each incoming sample.
            Singleton<GazeReceiverStore>.Instance.setGazePosition(gazePosition);
        }

        /// <summary>
        /// 양안 device를 사용할 때 따로 시선 정보를 받아오지 않고 한 개의 정보로 받아와서 사용할 경우 사용하는 함수이다. (peak16)
        /// </summary>
        private void setGazePosition(float x, float y) {
            gazePosition = new Vector2(x, y);
            Singleton<GazeReceiverStore>.Instance.setGazePosition(gazePosition);
        }

        /// <summary>
        /// 헤드셋에서 시선 정보가 업데이트 될 때마다 따로 따로 들어오는 시선 정보(좌, 우, 양안)를 관리하는 함수이다.
        /// </summary>
        private void initObservableGazeReceiveStream() {
            //한쪽 눈만 사용하는 경우 : 한쪽 눈의 시선 정보가 들어오면 즉시 시선 정보를 업데이트하고 서버에 보내기 위한 리스트에 데이터를 추가한다.
            Singleton<GazeReceiverStore>.Instance.leftGazeStream.Where(_ => Singleton<EyeDataStore>.Instance.isOneEye())
              .Subscribe(leftGazeInput => {
                  // The gaze point is set before the save check, so the aim point updates even
                  // when recording is off.
                  setGazePosition(leftGazeInput.gaze.x, leftGazeInput.gaze.y);

                  if (dataPlayViewModel == null) {
                      return;
                  }

                  if (dataPlayViewModel.isDataSaveStatus()) {
                      // Samples are queued only while saving; otherwise the lists are left
                      // untouched and no pairing occurs.
                      leftEyeList.Add(leftGazeInput);

                      if (checkLeftGazeData()) {
                          gatherLeftEyeData();
                      }
                  }
              }).AddTo(this.gameObject);

            Singleton<GazeReceiverStore>.Instance.rightGazeStream.Where(_ => Singleton<EyeDataStore>.Instance.isOneEye())
              .Subscribe(rightGazeInput => {
                  setGazePosition(rightGazeInput.gaze.x, rightGazeInput.gaze.y);

                  if (dataPlayViewModel == null) {
                      return;
                  }

                  if (dataPlayViewModel.isDataSaveStatus()) {
                      rightEyeList.Add(rightGazeInput);

                      if (checkRightGazeData()) {
                          gatherRightEyeData();
                      }
                  }
              }).AddTo(this.gameObject);

            //양안을 사용하는 경우 : 시선 정보가 들어왔을 때 바로 갱신하는 것이 아니라 
            // 양안의 데이터가 모두 들어왔을 때 설정하는 방식으로 되어있다.
            // 양안의 데이터 중 한쪽의 데이터만 있을 때는 조준점 설정이 되는 것이 아니라 따로 리스트에 저장해서 들어온 시간 슬롯이 가장 비슷한 것을 선택해서 설정하기 때문에 어색할 질 수 있다. 
            // 주로 포토뷰와 같은 곳에서 사용하는 방식이기 때문에 서버에 보내는 데이터를 동일하게 설정하는 부분이 있다.
            Singleton<GazeReceiverStore>.Instance.leftGazeStream.Where(_ => Singleton<EyeDataStore>.Instance.isTwoEyes())
              .Subscribe(leftGazeInput => {
                  // The left sample moves the aim point only when right-eye drawing is off, so a
                  // right-only display is not pulled by left data.
                  if (!Singleton<DrawingGazeStatusStore>.Instance.isDrawRightGaze()) {
                      setGazePosition(false, leftGazeInput.gaze.x, leftGazeInput.gaze.y);
                  }

                  if (dataPlayViewModel == null) {
                      return;
                  }

                  if (dataPlayViewModel.isDataSaveStatus()) {
                      // Each new sample triggers a pairing attempt, so pairs are emitted as soon
                      // as both eyes have a candidate.
                      leftEyeList.Add(leftGazeInput);
                      gatherTwoEyeData();
                  }
              }).AddTo(this.gameObject);

            Singleton<GazeReceiverStore>.Instance.rightGazeStream.Where(_ => Singleton<EyeDataStore>.Instance.isTwoEyes())
              .Subscribe(rightGazeInput => {
                  // Mirror of the left stream: right data is ignored for the aim point while
                  // left-eye drawing is on.
                  if (!Singleton<DrawingGazeStatusStore>.Instance.isDrawLeftGaze()) {
                      setGazePosition(true, rightGazeInput.gaze.x, rightGazeInput.gaze.y);
                  }

                  if (dataPlayViewModel == null) {
                      return;
                  }

                  if (dataPlayViewModel.isDataSaveStatus()) {
                      rightEyeList.Add(rightGazeInput);
                      gatherTwoEyeData();
                  }
              }).AddTo(this.gameObject);
        }
    }
}
