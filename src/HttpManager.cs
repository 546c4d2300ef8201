using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using ExperimentSceneScripts.Utils;
using ExperimentSceneScripts.ViewModel;
using UnityEngine;
using UnityEngine.Networking;
using PublicScripts.Store; 
using PublicScripts.Model; 
using PublicScripts.Utils;
#if UNITY_STANDALONE_WIN
using System.Diagnostics;
#endif
using PublicScripts.Store;
using PublicScripts.Model;
using Debug = UnityEngine.Debug;

public class HttpManager : PublicScripts.MonoBehaviourWrapper {
    private ExperimentSceneScripts.Utils.Utils utils;
    private Cookies cookies;

    private string baseUrl = Params.serverAddress;
    
    public bool downloadStopSign;
    
    private CustomCertificateHandler certHandler;

    private EntrypointViewModel entrypointViewModel;
    private DataSendViewModel dataSendViewModel;
    private SocketHandler socketHandler;

    private void Awake() {
        initGameObject();
        cookies = this.findGameObject<Cookies>();
        utils = this.findGameObject<ExperimentSceneScripts.Utils.Utils>();
    }

    // log collector용 코드
    public void startCoroutine_httpLogCollectorUrl() {
        StartCoroutine(httpLogCollectorUrl());
    }
    
    //디바이스 인증
    public void startCoroutine_httpDeviceAuthentication() {
        StartCoroutine(httpDeviceAuthentication());
    }
    
    //디바이스 등록
    public void startCoroutine_httpEnrollDevice() {
        StartCoroutine(httpEnrollDevice());
    }
    
    //시나리오 가져오기
    public void startCoroutine_httpGetScenario() {
        StartCoroutine(httpGetScenario());
    }
    
    //시나리오 다운로드
    public void downloadScenario(Scenario scenario, int seq, int totalSeq) {
        StartCoroutine(httpDownloadScenario(scenario, seq, totalSeq));
    }

    public void testDataSend() {
        Debug.Log("testDataSend");
        StartCoroutine(httpTestDataSend());
    }
    
    #region private method
    
    //디바이스 인증
    private IEnumerator httpDeviceAuthentication() {
        SentryManager.sendMessage("[HttpManager][httpDeviceAuthentication] Start");
        SentryManager.AddClassName(name).AddMethodName("httpDeviceAuthentication").AddMessage("Start")
            .AddBreadcrumb();
        string url = baseUrl + "/api/v1/device/auth/";
        string vrHmdId = DeviceManager.getVrHmdId();
        string pcId = DeviceManager.getPcId();
        string vrHmdType = DeviceManager.getVrHmdType();

        if (vrHmdId == "") {
            SentryManager.sendMessage("[HttpManager][httpDeviceAuthentication] vrHmdId is null");
            SentryManager.AddClassName(name).AddMethodName("httpDeviceAuthentication").AddMessage("vrHmdId is null")
                .AddBreadcrumb();
            entrypointViewModel.errorMsg("Error_Device_VrHmdNotConnected");
            yield break;
        }
        List<IMultipartFormSection> formData = new List<IMultipartFormSection> {
            new MultipartFormDataSection("vrHmdId", vrHmdId),
            new MultipartFormDataSection("pcId", pcId),
            new MultipartFormDataSection("vrHmdType", vrHmdType)
        };
        UnityWebRequest.ClearCookieCache();
        UnityWebRequest www = UnityWebRequest.Post(url, formData);
        www.certificateHandler = new CustomCertificateHandler();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError) {
            entrypointViewModel.errorMsg("Error_Http_httpDeviceAuthentication");
            SentryManager.sendError("[HttpManager][httpDeviceAuthentication] Fail",
                "isNetworkError:" + www.isNetworkError + " isHttpErorr:" + www.isHttpError + " resCode:" +
                www.responseCode);
        }
        else {
            if (www.isDone) {
                string res = www.downloadHandler.text;
                SentryManager.AddClassName(name).AddMethodName("httpDeviceAuthentication")
                    .AddMessage("response:" + res)
                    .AddBreadcrumb();
                switch (res) {
                    case "true":
                        if (!cookies.cookieParser(www)) {
                            yield break;
                        }

                        socketHandler.startSocket();
                        break;
                    case "already authenticated":
                        if (!cookies.cookieParser(www)) {
                            yield break;
                        }

                        socketHandler.startSocket();

                        break;
                    case "not enrolled device":
                        if (!cookies.cookieParser(www)) {
                            yield break;
                        }

                        socketHandler.startEnrollSocket();

                        break;
                    default:
                        SentryManager.sendError("[HttpManager][httpDeviceAuthentication] unintended response:" + res);
                        entrypointViewModel.errorMsg("Error_Http_httpDeviceAuthentication");
                        yield break;
                }
            }
        }
    }


    //디바이스 등록
    private IEnumerator httpEnrollDevice() {
        SentryManager.sendMessage("[HttpManager][httpEnrollDevice] Start");
        SentryManager.AddClassName(name).AddMethodName("httpEnrollDevice").AddMessage("Start")
            .AddBreadcrumb();
        string url = baseUrl + "/api/v1/device/enroll";
        UnityWebRequest.ClearCookieCache();
        UnityWebRequest www = UnityWebRequest.Get(url);
        www.SetRequestHeader("Cookie", "connect.sid=" + cookies.GetSessionCookie());
        www.certificateHandler = new CustomCertificateHandler();
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            entrypointViewModel.errorMsg("Error_Http_httpEnrollDevice");
            SentryManager.sendError("[HttpManager][httpEnrollDevice] Fail",
                "isNetworkError:" + www.isNetworkError + " isHttpErorr:" + www.isHttpError + " resCode:" +
                www.responseCode);
        }
        else {
            if (www.isDone) {
                try {
                    string res = www.downloadHandler.text;
                    SentryManager.AddClassName(name).AddMethodName("httpEnrollDevice").AddMessage("response:" + res)
                        .AddBreadcrumb();
                    JSONObject obj = new JSONObject(res);
                    entrypointViewModel.startEnroll(obj["payload"]["enrollNum"].ToString(),
                        obj["payload"]["timeToLive"].ToString());
                }
                catch (Exception e) {
                    SentryManager.sendError("[HttpManager][httpEnrollDevice] Exception", "Exception:" + e);
                    entrypointViewModel.errorMsg("Error_Http_httpEnrollDevice");
                }
            }
        }
    }


    private IEnumerator httpGetScenario() {
        SentryManager.sendMessage("[HttpManager][httpGetScenario] Start");
        SentryManager.AddClassName(name).AddMethodName("httpGetScenario").AddMessage("Start")
            .AddBreadcrumb();
        string url = baseUrl + "/api/v1/device/scenario/";
        
        UnityWebRequest.ClearCookieCache();
        UnityWebRequest www = UnityWebRequest.Get(url);
        www.SetRequestHeader("Cookie", "connect.sid=" + cookies.GetSessionCookie());
        www.certificateHandler = new CustomCertificateHandler();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError) {
            entrypointViewModel.errorMsg("Error_Http_httpGetScenario");
            SentryManager.sendError("[HttpManager][httpGetScenario] Fail",
                "isNetworkError:" + www.isNetworkError + " isHttpErorr:" + www.isHttpError + " resCode:" +
                www.responseCode);
        }
        else {
            if (www.isDone) {
                string res = www.downloadHandler.text;
                int firstIndex = res.IndexOf("payload", StringComparison.Ordinal);
                int lastIndex = res.Length;
                string payload = res.Substring(firstIndex + 9, lastIndex - firstIndex - 10);
                if (payload == "\"\"") {
                    SentryManager.AddClassName(name).AddMethodName("httpGetScenario").AddMessage("no scenario assigned")
                        .AddBreadcrumb();
                    entrypointViewModel.notErrorMsg("Not_Error_NoDataAssigned");
                    yield break;
                }

                Scenario scenario = JsonUtility.FromJson<Scenario>(payload); 
                
                Singleton<DataSendParamStore>.Instance.setScenarioId(scenario._id);
                Singleton<DataSendParamStore>.Instance.setScenarioCustomName(scenario.customName);

                entrypointViewModel.setScenarioDownloadView();
                entrypointViewModel.obtainScenario(scenario);
            }
        }
    }

    private IEnumerator httpDownloadScenario(Scenario scenario, int seq, int totalSeq) {
        // Scenario Sequence의 Scene 각 url
        string url = baseUrl + "/api/v1/scene/" + scenario.sequence[seq].sceneType + "/" +
                 scenario.sequence[seq]._id;
        SentryManager.sendMessage("[HttpManager][httpDownloadScenario] Start");
        SentryManager.AddClassName(name).AddMethodName("httpDownloadScenario")
            .AddMessage("Start seq:" + seq + " url: " + url)
            .AddBreadcrumb();
        UnityWebRequest.ClearCookieCache();
        UnityWebRequest req = UnityWebRequest.Get(url);
        req.SetRequestHeader("Cookie", "connect.sid=" + cookies.GetSessionCookie());
        req.certificateHandler = new CustomCertificateHandler();
        // 진행도 표시
        StartCoroutine(showProgress(req, seq, totalSeq));
        yield return req.SendWebRequest();
        
        if (downloadStopSign) {
            startCoroutine_httpGetScenario();
            downloadStopSign = false;
            yield break;
        }
        if (req.isHttpError || req.isNetworkError) {
            entrypointViewModel.errorMsg("Error_Http_httpdownloadScenario");
            SentryManager.sendError("[HttpManager][httpDownloadScenario] Fail",
                "seq:" + seq + " isNetworkError:" + req.isNetworkError + " isHttpErorr:" + req.isHttpError +
                " resCode:" + req.responseCode);
        }
        else {
            try {
                // Temp/UniqueString/ 폴더가 없는 경우 폴더 생성
                if (seq == 0) {
                    Directory.CreateDirectory(PathUtils.getUniquePath());
                }

                string path = Path.Combine(PathUtils.getUniquePath(),
                    "media" + seq + "." + utils.getMediaExtension(scenario.sequence[seq].mimetype));
                File.WriteAllBytes(path, req.downloadHandler.data);
                MediaDataUtil.addSceneInMedialist(scenario.sequence[seq], seq, path);
            }
            catch (IOException e) {
                SentryManager.sendError("[HttpManager][httpDownloadScenario] Exception", "Exception:" + e);
                entrypointViewModel.errorMsg("Error_Http_httpdownloadScenario");
                yield break;
            }

            if (seq == totalSeq - 1) {
                entrypointViewModel.dataReady();
            }
            else {
                downloadScenario(scenario, seq + 1, totalSeq);
            }
        }
    }

    private IEnumerator showProgress(UnityWebRequest www, int seq, int totalSeq) {
        while (!www.isDone) {
            if (downloadStopSign || www.isHttpError || www.isNetworkError) {
                yield break;
            }
            float progress = www.downloadProgress;
            progress = Mathf.Max(0, progress);
            string progressguage = Math.Truncate(progress * 100).ToString();
            entrypointViewModel.dataProgress(seq + 1, totalSeq,progressguage);
            yield return new WaitForSeconds(0.25f);
        }
    }

    private void OnApplicationQuit() {
        SentryManager.sendMessage("Application Quit");
    }

    private IEnumerator httpTestDataSend() {
        SentryManager.sendMessage("[HttpManager][httpTestDataSend] Start");
        SentryManager.AddClassName(name).AddMethodName("httpTestResult").AddMessage("Start")
            .AddBreadcrumb();
        string url = baseUrl + "/api/v1/exp-result/";
        string scenarioId = Singleton<DataSendParamStore>.Instance.getScenarioId();
        string testName = Singleton<DataSendParamStore>.Instance.getTestName();
        string adminFlag = "false";
        //임시로 사용시에만 True로
        string eyeType = Singleton<EyeDataStore>.Instance.getEyeType().ToString();
        string eyeSelect = null;
        if (Singleton<EyeDataStore>.Instance.isOneEye()) {
            eyeSelect = Model.EyeSelect.Right.ToString();
        }
        else if (Singleton<EyeDataStore>.Instance.isTwoEyes()) {
            eyeSelect = Model.EyeSelect.Binocular.ToString();
        }


        List<CalibrationResult> calibrationResults = getCalibrationResults();
        
        string csvPath = PathUtils.getCsvPath();

        if (File.Exists(csvPath)) {
            byte[] csvData = File.ReadAllBytes(csvPath);
            List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
            UnityWebRequest.ClearCookieCache();

            ExpResultMetadata metadata = new ExpResultMetadata {
                scenarioId = scenarioId,
                customName = testName,
                age = Singleton<DataSendParamStore>.Instance.getAge(),
                gender = Singleton<DataSendParamStore>.Instance.getGender(),
                deviceName = Singleton<DataSendParamStore>.Instance.getCurrDeviceName(),
                deviceWidth = Singleton<DataSendParamStore>.Instance.getDeviceWidth(),
                deviceHeight = Singleton<DataSendParamStore>.Instance.getDeviceHeight(),
                eyeType = eyeType,
                eyeSelect = eyeSelect,
                calibrationResults = calibrationResults
            };
    
            formData.Add(new MultipartFormDataSection("scenarioId", scenarioId));
            formData.Add(new MultipartFormDataSection("adminFlag", adminFlag));
            formData.Add(new MultipartFormDataSection("metadata", JsonUtility.ToJson(metadata)));
            formData.Add(new MultipartFormFileSection("file", csvData, testName + ".csv", "text/csv"));

            UnityWebRequest www = UnityWebRequest.Post(url, formData);
            www.SetRequestHeader("Cookie", "connect.sid=" + cookies.GetSessionCookie());
            www.certificateHandler = new CustomCertificateHandler();
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError) {
                SentryManager.sendError("[HttpManager][httpTestResult] Fail",
                    "isNetworkError:" + www.isNetworkError + " isHttpErorr:" + www.isHttpError + " resCode:" +
                    www.responseCode);
                dataSendViewModel.transferError();
            }
            else {
                long res = www.responseCode;
                switch (res) {
                    case 200:
                        SentryManager.AddClassName(name).AddMethodName("httpTestResult").AddMessage("Success")
                            .AddBreadcrumb();
                        dataSendViewModel.setDelayView();
                        break;
                    default:
                        SentryManager.sendError("[HttpManager][httpTestResult] Fail", "resCode:" + www.responseCode);
                        dataSendViewModel.transferError();
                        break;
                }
            }
        }
        else {
            SentryManager.sendError("[HttpManager][httpTestResult] File.Exists (csvPath) == false");
            dataSendViewModel.transferError();
        }
    }

    private List<CalibrationResult> getCalibrationResults() {
        List<CalibrationResult> calibrationResults = new List<CalibrationResult>();

        VCCalibrationClient client = VCCalibrationClient.getInstance();
        int index = client.getCurrentCalibrationIndex();

        float[] accuracy,
            variance,
            calibrationX,
            mappingX,
            calibrationY,
            mappingY;
        client.getCalibrationQuality(index, out accuracy, out variance, out calibrationX, out mappingX, out calibrationY,
            out mappingY);
        if (accuracy[0].Equals(-1f)) {
            Debug.Log("슬롯에 데이터가 없다");
            return null;
        }

        for (var i = 0; i < accuracy.Length; i++) {
            calibrationResults.Add(new CalibrationResult {
                accuracy = accuracy[i],
                variance = variance[i],
                calibrationX = calibrationX[i],
                calibrationY = calibrationY[i],
                mappingX = mappingX[i],
                mappingY = mappingY[i]
            });
        }

        return calibrationResults;
    }

    //Gameobject초기화 & Held객체생성
    private void initGameObject() {
        entrypointViewModel = this.findGameObject<EntrypointViewModel>();
        dataSendViewModel = this.findGameObject<DataSendViewModel>();
        socketHandler = this.findGameObject<SocketHandler>();
    }
    
    private IEnumerator httpLogCollectorUrl() {
        SentryManager.AddClassName(name).AddMethodName("httpLogCollectorUrl").AddMessage("Start")
            .AddBreadcrumb();
        string url = baseUrl + "/api/v1/device/log/";
        
        UnityWebRequest.ClearCookieCache();
        UnityWebRequest www = UnityWebRequest.Get(url);
        www.certificateHandler = new CustomCertificateHandler();
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError) {
            SentryManager.sendError("[HttpManager][httpLogCollectorUrl] Fail",
                "isNetworkError:" + www.isNetworkError + " isHttpErorr:" + www.isHttpError + " resCode:" +
                www.responseCode);
            entrypointViewModel.errorMsg("Error_Http_httpDeviceAuthentication");
        }
        else {
            if (www.isDone) {
                var url_result = www.downloadHandler.text;
                Uri uriResult;
                bool result = Uri.TryCreate(url_result, UriKind.Absolute, out uriResult)
                       && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                if (result)
                {
                    SentryManager.initSentry(url_result);
                }
                entrypointViewModel.startAuthentication();
            }
        }           
    }

    #endregion

    public class CustomCertificateHandler : CertificateHandler {
        //https://answers.unity.com/questions/1538047/sslv3-alert-bad-certificate-problem-on-some-device.html
        //회사키, aws키, dummykey
        private static readonly string PUB_KEY =
            "3082010A0282010100AD6412D3444C8B292A981D326A68639013EC01303B4EB2678D0DA7C5FB88326BFC760B21D8FF36E7C74FA7025904E609C95CD27EC62293F2EB4E39E1B0016880AE44EDA583D4184D79842B735A5C0B34A5B00276664F9E01A08A473FA66B048FF14EB295346D1167D6E82E9C7964407F9B85A86B34F0C1A9258B6CE4C1B37A2CB85D1DB3EFAFEB37684D81388CF61F7E0C77392BAAC974A1CC11C789A9F8497FBE4BB303794F68401E69F41899714A9643F06DB428517CE1FD622421AF25DC9FEF984720350495E062AEBDF12EAEC2F50CD72AD4F41EC69B2D91422CBB4BFB0B0579E29BF243ABDD041AF3F19957CD51711972D37F960F169D86B5D05B25FBF50203010001";

        private static readonly string AWS_PUB_KEY =
            "3082010A0282010100FAB8271A84217D7758D7D7D4A06ADC00B59693E1EFE44570E7B9274703C44E71B16811EA8453BCC03527E767B9479F41E1AA23D6CC2016260DB36F2CE10C0F82160FBCA0F18FFFC3EC15003777E749DDCB2577E4B3A4B6C55BE44564D527FB63347FDCF6A002011AF575D68B21303A5AA67D95D55F2470DE64EFCDEF1EEAFCE2FB7CE963901236AD8D69D35CF2BC9DE77A531ED45CC83AAE97EBB6EB06265C6911304A37D91C8874FBDFD8C30D1A8113B628A712FDF1DB107E3EA4F70222EADE05720B84948F7193A6E2137245BC633A4E8F48D78813AD2786E56146AD9C296FA6B86B591B9A538870F6E6F1B6955EA3A02E1F350B0D09328C464D4EA416CA550203010001";
        
        private static readonly string dummykey =
            "3082010A0282010100ECCD08BAC8A1B7E7FCEE9E84CD03F26735479CC5991C29F6A5061D93CE7AC033EF3C4711552C6B7C0872416E53B0966C52519C09AE9811480C919E125F3A2985186512B5BD84174BA86E3C0FEC937E46B90CAE36E5BC4924202EAE0278E3655CA903573C7BB996BB1CBEBB330F645F49931E135E4B299D33E3C8C3E313190FB56B05278265F4E75EE618EB83C5821153ECB75E4AAA6D69DCD3571BA0E22324E53B55B0C0DC841C846AF412100B4B65D95BA4C41AE4B2FD4E94A191CCB9A40568731AEA62B1BD110D370E497FE4D840BDD213BAA4DFE20E6ADF0E12380BA3573E87E8B1143173FD314BA272BFCBAD7D6F95205D808129199B200E13D1D73851EB0203010001";
        
        protected override bool ValidateCertificate(byte[] certificateData) {
            SentryManager.AddClassName("HttpManager").AddMethodName("ValidateCertificate").AddMessage("Start")
                .AddBreadcrumb();
            string pk = new X509Certificate2(certificateData).GetPublicKeyString();
            if (pk.Equals(PUB_KEY)) {
                return true;
            }
            
            if (pk.Equals(AWS_PUB_KEY))
            {
                return true;
            }
            
            if (pk.Equals(dummykey)) {
                return true;
            }

            Debug.Log(pk);
            
            SentryManager.sendError("[DataPlayManager][ValidateCertificate] Fail pk", "publicKey:"+ pk);
            Debug.LogError("[DataPlayManager][ValidateCertificate] Fail pk : publicKey:"+ pk);
            return false;
        }
    }
}
