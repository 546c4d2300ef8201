using System;
using System.Text;

using PublicScripts.Store;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace PublicScripts {
    /// <summary>
    /// 캘리브레이션 결과 정보의 캘리브레이션 결과(Accuracy, variance, mapping data)를 보여주기 위한 뷰모델이다.
    /// </summary>
    public class CalibrationResultVM : ViewModel {
        public Button toggleCalibrationResultInEvaluationBtn;
        public GameObject calibrationResultOption;

        /// <summary>
        /// 계산할 값이 없을 때 null일 경우 등 체크 표시를 보여 줄만한 상황이 아닐 경우 사용
        /// </summary>
        private Sprite roundCheckIcon;
        private Sprite roundDashIcon;

        /// <summary>
        /// 해당 프로퍼티는 에디터상에서 인스펙터로 참조할 수 있어야 하기 때문에 public으로 설정하였다.
        /// </summary>
        public GameObject resultSlotContent;

        private ReactiveProperty<bool> calibrationResultBtnFlag = new ReactiveProperty<bool>(false);

        private VCCalibrationClient vcCalibrationClient;

        private void Start() {
            initSprite();

            initObservableCalibrationResultInEvaluationBtnFlag();

            initObserverResultSlotContent();
        }

        private void initSprite() {
            roundCheckIcon = Resources.Load<Sprite>("Blue UI Pack/white_check");
            roundDashIcon = Resources.Load<Sprite>("Blue UI Pack/white_minus");
        }

        public void onCalibratulResultExternalToggleBtnClick() {
            if (Singleton<SceneStore>.Instance.isEvaluationScene()) {
                calibrationResultBtnFlag.Value = !calibrationResultBtnFlag.Value;
            }
        }

        public void setCalibrationResultBtnFlag(bool flag) {
            calibrationResultBtnFlag.Value = flag;
        }

        private void initObservableCalibrationResultInEvaluationBtnFlag() {
            // AsObservable hides the ReactiveProperty type, but the current value is still emitted
            // on subscribe, so the false branch runs once at start and sets the dash state.
            calibrationResultBtnFlag                                         //value changed observable 생성
              .AsObservable()                                                //reactiveProperty로 변수 정의를 할 경우 subscribe하면 최초에 설정한 값을 바로 받아오기 때문에 명시적으로 선언해준다.
              .Where(flag => flag == true)                                   //value가 true일 경우 조건을 걸어준다.
              .Subscribe(_ => setBtnPositiveCheck(toggleCalibrationResultInEvaluationBtn));

            calibrationResultBtnFlag                                         //value changed observable 생성
              .AsObservable()                                                //reactiveProperty로 변수 정의를 할 경우 subscribe하면 최초에 설정한 값을 바로 받아오기 때문에 명시적으로 선언해준다.
              .Where(flag => flag == false)                                  //value가 false일 경우 조건을 걸어준다.
              .Subscribe(_ => {
                  // Hiding all mapping data before resetting the button keeps stale calibration
                  // points from staying visible when the panel closes.
                  mainThreadNotify("SET_ACTIVE_MAPPING_DATA_ALL", false, null, null);
                  setBtnNeutralDash(toggleCalibrationResultInEvaluationBtn);
              });
        }

        private void setBtnPositiveCheck(Button btn) {
            Debug.Log("setbtn posi");

            // UI changes go through mainThreadNotify messages; the string keys must match the
            // receiver's handlers exactly or the change is silently lost.
            mainThreadNotify("SET_ACTIVE_MAPPING_POINTS", true, null, null);
            mainThreadNotify("SET_BUTTON_COLOR_BLUE_ON_RESEARCHER_SETTINGS", btn, null, null);
            mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", btn, roundCheckIcon, null);
            mainThreadNotify("SET_ACTIVE_EXTERNAL_GAMEOBJECT", calibrationResultOption, true, null);
        }

        private void setBtnNeutralDash(Button btn) {
            Debug.Log("setbtn neutr");

            mainThreadNotify("SET_ACTIVE_MAPPING_POINTS", false, null, null);
            mainThreadNotify("SET_BUTTON_COLOR_WHITE_ON_RESEARCHER_SETTINGS", btn, null, null);
            mainThreadNotify("SET_BUTTON_IMAGE_ON_RESEARCHER_SETTINGS", btn, roundDashIcon, null);
            mainThreadNotify("SET_ACTIVE_EXTERNAL_GAMEOBJECT", calibrationResultOption, false, null);
        }

        /// <summary>
        /// 슬롯을 표시하는 토글드롭다운을 관찰하여 캘리브레이션 번호를 알아내고 caliration quality 값을 받아오면 시각화 하는 로직
        /// </summary>
        private void initObserverResultSlotContent() {
            // Polled every frame because the dropdown text is read rather than observed through an
            // event.
            this.UpdateAsObservable()
              //슬롯 번호를 가져오지 못했을 경우에는 전부 막는다.
              .Where(_ => resultSlotContent.GetComponentInChildren<Text>() != null)

              //해당 컴포넌트의 텍스트를 관찰하지만 텍스트 별 구분은 하지 않는다.
              .Select(_ => resultSlotContent.GetComponentInChildren<Text>().text)

              //consecutive equals에 해당하는 항목은 버린다.
              .DistinctUntilChanged()

              //option 텍스트일 경우 필터링
              .Where(text => text.Contains("Option") == false)

              .Take(1)
              .Subscribe(slotText => {
                  if (int.TryParse(slotText, out int slotNumber)) {
                      vcCalibrationClient = VCCalibrationClient.getInstance();
                      int index = vcCalibrationClient.getCurrentCalibrationIndex();
                      if (slotNumber.Equals(index) == false) {
                          // Steps through the options until the current index shows, or back to
                          // the first slot shown when no option is that index.
                          Text slotLabel = resultSlotContent.GetComponentInChildren<Text>();
                          var optionsManager = calibrationResultOption.GetComponent<VRUiKits.Utils.OptionsManager>();
                          do {
                              optionsManager.NextOption();
                          } while (slotLabel.text != index.ToString() && slotLabel.text != slotText);
                      }
                  }
              })
              .AddTo(gameObject);

            // This stream keeps running for the object's lifetime and reloads quality data on
            // every label change.
            this.UpdateAsObservable()
              //슬롯 번호를 가져오지 못했을 경우에는 전부 막는다.
              .Where(_ => resultSlotContent.GetComponentInChildren<Text>() != null)

              //해당 컴포넌트의 텍스트를 관찰하지만 텍스트 별 구분은 하지 않는다.
              .Select(_ => resultSlotContent.GetComponentInChildren<Text>().text)

              //consecutive equals에 해당하는 항목은 버린다.
              .DistinctUntilChanged()

              //Dropdown DataText에 들어있는 값은 int형태의 문자여야 한다. onPointerClick 입력 시 text 값이 바뀌는 경우가 있기 때문에 체크해준다.
              .Subscribe(slotText => {
                  // Non-numeric labels are ignored, so a transient text change during a click does
                  // not request a slot.
                  if (int.TryParse(slotText, out int slotNumber)) {
                      getCalibrationQuality(slotNumber);
                  }
              })
              .AddTo(gameObject);
        }

        private void getCalibrationQuality(int slotNumber) {
            vcCalibrationClient = VCCalibrationClient.getInstance();

            vcCalibrationClient.getCalibrationQuality(
              slotNumber,
              out var accuracyArr,
              out var varianceArr,
              out var calibPointLeftX,
              out var mappingLeftX,
              out var calibPointLeftY,
              out var mappingLeftY);

            Debug.Log(" ---------- ");
            debugLogFloatArray(accuracyArr, "accuracy");
            debugLogFloatArray(varianceArr, "variance");
            debugLogFloatArray(calibPointLeftX, "calibrationX");
            debugLogFloatArray(calibPointLeftY, "calibrationY");
            debugLogFloatArray(mappingLeftX, "mappingX");
            debugLogFloatArray(mappingLeftY, "mappingY");

            // 슬롯에 데이터가 없을 경우 VRT에 저장된 로우 데이터 값이 들어오기 때문에
            // 슬롯에 데이터 존재여부 체크를 해줘야한다. (gaze calibration quality)
            if (accuracyArr[0].Equals(-1f)) {
                Debug.Log("슬롯에 데이터가 없다.");
                mainThreadNotify("SET_ACTIVE_MAPPING_POINTS", false, null, null);
                return;
            }

            mainThreadNotify("SET_ACTIVE_MAPPING_POINTS", true, null, null);
            mainThreadNotify("SET_ACTIVE_MAPPING_DATA_ALL", true, null, null);

            var len = accuracyArr.Length;
            // varianceArr and both mapping arrays are indexed by accuracyArr's length, so they
            // must be at least as long or this throws.
            for (var i = 0; i < len; ++i) {
                mainThreadNotify("SET_TEXT_CALIBRATION_RESULT_ACCURACY_IN_EVALUATION", i, accuracyArr[i], null);
                mainThreadNotify("SET_CALIBRATION_RESULT_VARIANCE_IN_EVALUATION", i, varianceArr[i], null);
                // Only the left-eye mapping coordinates are shown; the calibration point arrays
                // are logged but not displayed.
                var mappingPos = new Vector2(mappingLeftX[i], mappingLeftY[i]);
                mainThreadNotify("SET_CALIBRATION_RESULT_MAPPING_DATA_IN_EVALUATION", i, mappingPos, null);
            }
        }

        private void debugLogFloatArray(float[] values, string label) {
            var builder = new StringBuilder($"{label} : ");
            foreach (var value in values) {
                builder.Append($"{value} ");
            }
            Debug.Log(builder);
        }
    }
}
