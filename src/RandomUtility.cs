/*
 * Weighted random pick: SelectIndex returns index i with probability equal to weight i divided by
 * the sum of all weights.
 */
using UnityEngine;

public static class RandomUtility {
  // probabilities are NOT normalized.
  public static int SelectIndex(float[] probabilities) {
    float total = 0f;
    for (int i = 0; i < probabilities.Length; ++i) {
      total += probabilities[i];
    }

    // An empty array or a total of zero or less returns index 0.
    if (total <= 0f) {
      return 0;
    }

    float cumulation = 0f;
    float r = Random.value;
    for (int i = 0; i < probabilities.Length; ++i) {
      float p = probabilities[i] / total;
      cumulation += p;

      if (r <= cumulation) {
        return i;
      }
    }

    return 0;
  }
}
