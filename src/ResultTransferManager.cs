using System.Collections;
using ExperimentSceneScripts;
using ExperimentSceneScripts.Utils;
using ExperimentSceneScripts.ViewModel;
using UnityEngine;
using UnityEngine.Networking;
using PublicScripts.Store;
using PublicScripts.Utils;
#if UNITY_STANDALONE_WIN
using System.Diagnostics;
#endif
using PublicScripts.Store;
using PublicScripts.Model;
using Debug = UnityEngine.Debug;

public class ResultTransferManager : PublicScripts.MonoBehaviourWrapper {
    private HttpManager httpManager;
    private ResultTransferViewManager resultTransferViewManager;
    
    private bool viewChangeFlag;
    private float viewChangeTime;
    
    // 결과전송화면에서 시나리오변경이 발생하였을 때 플래그
    public bool scenarioChangeDuringPlayFlag;
    
    // 에러뷰 플래그 - 데이터 전송에 실패시
    private bool errorViewFlag;
    private float errorViewTime;
    
    // 전송 결과 확인화면 -> 대기화면 전환 delay시간
    private const float cDelayTime = 2f;
    // 데이터 전송화면 -> 재시작 화면 전환 delay시간
    private const float cErrorTime = 8f;
    
    
    private void Awake() {
        // Held 객체 획득
        httpManager = this.findGameObject<HttpManager>();
        resultTransferViewManager = this.findGameObject<ResultTransferViewManager>();
    }

    private void Start() {
        viewChangeTime = 0f;
    }
    
    private void Update() {
        if (viewChangeFlag) {
            viewChangeTime += Time.deltaTime;
            if (viewChangeTime > cDelayTime) {
                viewChangeFlag = false;
                viewChangeTime = 0f;
                resultTransferViewManager.viewChangeToReadyView(scenarioChangeDuringPlayFlag);
                scenarioChangeDuringPlayFlag = false;
            }
        }
        if (errorViewFlag) {
            errorViewTime += Time.deltaTime;
            if (errorViewTime > cErrorTime) {
                errorViewFlag = false;
                errorViewTime = 0f;
                resultTransferViewManager.viewChangeToReadyView(scenarioChangeDuringPlayFlag);
                scenarioChangeDuringPlayFlag = false;
            }
        }
    }
    
    /// <summary>
    /// Experiment Data to Web
    /// </summary>
    public void sendExperimentDataToWeb() {
        SentryManager.AddClassName(name).AddMethodName("transferData").AddMessage("Start")
            .AddBreadcrumb();
        resultTransferViewManager.setFinishView();
        
        if (Singleton<EyeDataStore>.Instance.gazeDataExist) {
            SentryManager.AddClassName(name).AddMethodName("transferData").AddMessage("gazeData Exist")
                .AddBreadcrumb();
            StartCoroutine(waitFlushEnd());
        }
        else {
            SentryManager.sendMessage("[ResultTransferManager][transferData] gazeData not Exist");
            SentryManager.AddClassName(name).AddMethodName("transferData").AddMessage("gazeData not Exist")
                .AddBreadcrumb();
            setDelayView();
        }
    }

    private IEnumerator waitFlushEnd() {
        while (!Singleton<EyeDataStore>.Instance.flushFlag) {
            yield return null;
        }
        if(Params.isBuildInUnityEditor) { Debug.Log("waitFlushEnd : flush flag true");}
        httpManager.testDataSend();
    }
    
    public void setDelayView() {
        viewChangeFlag = true;
        resultTransferViewManager.setDelayView();
    }
    
    public void transferError() {
        errorViewFlag = true;
        resultTransferViewManager.transferError();
    }
}
