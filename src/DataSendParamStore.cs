/// <summary>
/// Holds, as one shared instance, the values of the current run that are later read back as
/// strings: scenario id, test name, age, gender, custom scenario name, current device name and the
/// per-eye display size. Each setter overwrites the previous value. Most setters also record a
/// Sentry breadcrumb with the new value before storing it; setCurrDeviceName and
/// setDeviceResolution do not. SocketHandler fills test name, age and gender when a scenarioStart
/// event arrives, so the string getters return null until their setter has run.
/// </summary>
public class DataSendParamStore : Singleton<DataSendParamStore>
{
    private string scenarioId;
    private string testName;
    private string age;
    private string gender;

    private string currentDeviceName;
    private float deviceWidth;
    private float deviceHeight;

    private string scenarioCustomName;

    public void setScenarioId(string id) {
        SentryManager.AddClassName("ResultTransferParamStore").AddMethodName("setScenarioId").AddMessage("scenarioId:" + id).AddBreadcrumb();
        scenarioId = id;
    }
    public string getScenarioId() {
        return scenarioId;
    }

    public void setTestName(string name) {
        SentryManager.AddClassName("ResultTransferParamStore").AddMethodName("setTestName").AddMessage("testName:" + name).AddBreadcrumb();
        testName = name;
    }
    public string getTestName() {
        return testName;
    }
    public void setAge(string age_) {
        SentryManager.AddClassName("ResultTransferParamStore").AddMethodName("setAge").AddMessage("age:" + age_).AddBreadcrumb();
        age = age_;
    }
    public string getAge() {
        return age;
    }
    public void setGender(string gender_) {
        SentryManager.AddClassName("ResultTransferParamStore").AddMethodName("setGender").AddMessage("gender:" + gender_).AddBreadcrumb();
        gender = gender_;
    }
    public string getGender() {
        return gender;
    }

    public void setCurrDeviceName(string name) {
        currentDeviceName = name;
    }
    public string getCurrDeviceName() {
        return currentDeviceName;
    }

    public void setScenarioCustomName(string customName)
    {
        SentryManager.AddClassName("ResultTransferParamStore").AddMethodName("setScenarioCustomName").AddMessage("customName:" + customName).AddBreadcrumb();
        scenarioCustomName = customName;
    }
    public string getScenarioCustomName()
    {
        return scenarioCustomName;
    }

    /// <summary>
    /// Only the exact strings "VIVE" and "VIVE_PRO" are matched, and each picks a width and a
    /// height constant from Params. Any other name, including null, leaves the previous width and
    /// height unchanged; both are 0 before the first match.
    /// </summary>
    public void setDeviceResolution(string deviceName)
    {
        if (deviceName == "VIVE")
        {
            deviceWidth = PublicScripts.Utils.Params.VIVE_WIDTH_PER_EYE;
            deviceHeight = PublicScripts.Utils.Params.VIVE_HEIGHT_PER_EYE;
        }
        else if (deviceName == "VIVE_PRO")
        {
            deviceWidth = PublicScripts.Utils.Params.VIVERPO_WIDTH_PER_EYE;
            deviceHeight = PublicScripts.Utils.Params.VIVEPRO_HEIGHT_PER_EYE;
        }
    }
    /// <summary>
    /// Converts the float through string concatenation, so a width that was never set comes back as
    /// "0"; getDeviceHeight works the same way.
    /// </summary>
    public string getDeviceWidth() {
        return "" + deviceWidth;
    }
    public string getDeviceHeight()
    {
        return "" + deviceHeight;
    }

}
