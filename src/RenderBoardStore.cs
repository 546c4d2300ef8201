/*
 * Holds references to two scene boards, one playing and one waiting, and passes activation and
 * local position changes on to them. After setWaitingBoardToPlayingBoard both fields name the same
 * object, so changes to either one reach that board until setWaitingBoard supplies a new one.
 */
using PublicScripts;
using UnityEngine;

public class RenderBoardStore : Singleton<RenderBoardStore> {
    private GameObject playingBoard;
    private GameObject waitingBoard;

    public void setPlayingBoard(GameObject board) {
        playingBoard = board;
    }

    public void setActivePlayingBoard(bool flag) {
        playingBoard.SetActive(flag);
    }

    public GameObject getPlayingBoard() {
        return playingBoard;
    }

    public void setPlayingBoardLocalPosition(Vector3 v) {
        playingBoard.transform.localPosition = v;
    }
    
    public void setWaitingBoard(GameObject board) {
        waitingBoard = board;
    }

    public void setActiveWaitingBoard(bool flag) {
        waitingBoard.SetActive(flag);
    }
    
    public GameObject getWaitingBoard() {
        return waitingBoard;
    }

    public void setWaitingBoardToPlayingBoard() {
        playingBoard = waitingBoard;
    }

    public void setWaitingBoardLocalPosition(Vector3 v) {
        waitingBoard.transform.localPosition = v;
    }
}
