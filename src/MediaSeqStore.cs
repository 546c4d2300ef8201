/*
 * Stores the current media index and derives neighbouring indices from it, clamped to the media
 * list.
 */
using ExperimentSceneScripts.Utils;
using PublicScripts;
using UnityEngine;

public class MediaSeqStore : Singleton<MediaSeqStore> {
    private int mediaSeq;

    public void setMediaSeq(int seq) {
        mediaSeq = seq;
    }

    public int getMediaSeq() {
        return mediaSeq;
    }

    public int currMediaSeq() {
        // The result is capped at the last index: with 5 items and a stored 7 it returns 4, and
        // with stored 0 an empty list gives -1.
        return Mathf.Min(getMediaSeq(), MediaDataUtil.getMediaListCount() - 1);
    }

    public int nextMediaSeq() {
        return Mathf.Min(getMediaSeq() + 1, MediaDataUtil.getMediaListCount() - 1);
    }

    public int previousMediaSeq() {
        return Mathf.Max(getMediaSeq() - 1, 0);
    }
}
