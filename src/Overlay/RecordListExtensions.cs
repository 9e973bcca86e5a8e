/*
 * Extension methods pick sprites whose width, or width and height, match exactly. They either run
 * a callback on each match in list order or copy the matches into a new list. A null list or
 * callback makes the callback versions return without doing anything.
 */
using System;
using System.Collections.Generic;

namespace Overlay {
    //List拡張クラス
    public static class RecordListExtensions {
        public static void ForEachMatching(this List<SpriteData> list, uint width, Action<SpriteData> action) {
            if (list == null || action == null) {
                return;
            }
            for (int i = 0; i < list.Count; i++) {
                if (list[i].Width == width) { action(list[i]); }
            }
        }

        public static void ForEachMatching(this List<SpriteData> list, uint width, uint height, Action<SpriteData> action) {
            if (list == null || action == null) {
                return;
            }
            for (int i = 0; i < list.Count; i++) {
                if (list[i].Width == width && list[i].Height == height) { action(list[i]); }
            }
        }

        public static List<SpriteData> FindMatching(this List<SpriteData> list, uint width) {
            if (list == null) {
                // A null list gives null, but a list with no matches gives an empty list.
                return null;
            }
            List<SpriteData> c = new List<SpriteData>();
            for (int i = 0; i < list.Count; i++) {
                if (list[i].Width == width) { c.Add(list[i]); }
            }
            return c;
        }
    }
}
