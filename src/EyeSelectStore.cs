/*
 * Keeps an observable eye selection, created in Start with Right as its first value.
 */
using Model;
using PublicScripts;
using UniRx;

public class EyeSelectStore : Singleton<EyeSelectStore> {
    private ReactiveProperty<EyeSelect> eyeSelect;
    
    private void Start() {
        eyeSelect = new ReactiveProperty<EyeSelect>(EyeSelect.Right);
    }
}
