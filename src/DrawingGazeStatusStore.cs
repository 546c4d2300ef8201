/*
 * Holds one drawing-gaze status as an observable value shared through the singleton and answers
 * questions about it. The status starts as None in Awake, setStatus replaces it, and subscribers
 * to getReactiveStatus see each change. The predicates group the values into normal gaze, admin
 * gaze, and per-side tests that accept either kind.
 */
using PublicScripts;
using UniRx;
using UnityEngine;

public class DrawingGazeStatusStore : Singleton<DrawingGazeStatusStore> {
    private ReactiveProperty<DrawingGazeStatus> status;
    
    private void Awake() {
        // Created in Awake, so other components can read it from their Start; a call that runs
        // before this Awake finds the field null.
        status = new ReactiveProperty<DrawingGazeStatus>(DrawingGazeStatus.None);
    }
    
    private void Start() {
    }

    public void setStatus(DrawingGazeStatus s) {
        status.Value = s;
    }

    public DrawingGazeStatus getStatus() {
        return status.Value;
    }

    public ReactiveProperty<DrawingGazeStatus> getReactiveStatus() {
        return status;
    }
    
    public bool isNone() {
        return status.Value.Equals(DrawingGazeStatus.None);
    }

    public bool isDrawing() {
        // True for every value except None, including the admin values.
        return !isNone();
    }

    public bool isLeftGaze() {
        return status.Value.Equals(DrawingGazeStatus.LeftGaze);
    }

    public bool isRightGaze() {
        return status.Value.Equals(DrawingGazeStatus.RightGaze);
    }
    
    public bool isBothGaze() {
        return status.Value.Equals(DrawingGazeStatus.BothGaze);
    }

    public bool isNormalDraw() {
        // This test covers normal values only, so an admin status gives false here even though
        // isDrawing is true.
        return isRightGaze() || isLeftGaze() || isBothGaze();
    }
    
    public bool isAdmin() {
        // Admin values only; isNormalDraw and isAdmin are never true together.
        return isLeftGazeOnlyAdmin() || isRightGazeOnlyAdmin() || isBothGazeOnlyAdmin();
    }

    public bool isLeftGazeOnlyAdmin() {
        return status.Value.Equals(DrawingGazeStatus.AdminLeftGaze);
    }

    public bool isRightGazeOnlyAdmin() {
        return status.Value.Equals(DrawingGazeStatus.AdminRightGaze);
    }
    
    
    public bool isBothGazeOnlyAdmin() {
        return status.Value.Equals(DrawingGazeStatus.AdminBothGaze);
    }
    
    public bool isDrawRightGaze() {
        // The per-side tests accept the normal and the admin value alike, unlike isRightGaze or
        // isRightGazeOnlyAdmin.
        return status.Value.Equals(DrawingGazeStatus.RightGaze) || status.Value.Equals(DrawingGazeStatus.AdminRightGaze);
    }
    
    public bool isDrawLeftGaze() {
        return status.Value.Equals(DrawingGazeStatus.LeftGaze) || status.Value.Equals(DrawingGazeStatus.AdminLeftGaze);
    }
    
    public bool isDrawBothGaze() {
        return status.Value.Equals(DrawingGazeStatus.BothGaze) || status.Value.Equals(DrawingGazeStatus.AdminBothGaze);
    }

}
