using System;
using System.Collections.Generic;

/// <summary>
/// 시나리오 데이터를 저장하는 구조체
/// </summary>
[Serializable]
public class Scenario
{
    /// <summary>
    /// 시나리오 고유 아이디
    /// </summary>
    public string _id;
    /// <summary>
    /// 시나리오 제목
    /// </summary>
    public string customName;
    /// <summary>
    /// 시나리오가 제작된 순서
    /// Sequence만 저장하면 시나리오 제작 가능
    /// </summary>
    public List<ScenarioComponent> sequence = new List<ScenarioComponent>();
}
