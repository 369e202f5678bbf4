/*
 * Border element that shows a randomly chosen sprite variant with a random size, offset and flip.
 * The choice weights are static, shared by all billboards initialized in the same frame. A
 * temporary object runs a coroutine that sets each weight to 1, waits one frame, then clears them
 * and destroys itself. Each pick multiplies the chosen weight by 0.7, so variants already used in
 * that frame become less likely.
 */
using System.Collections;
using UnityEngine;

public class ZoneBorderBillboard : ZoneBorderElement
{
    [System.Serializable]
    private class Variant
    {
        public Sprite Sprite;
        public float Scale = 1.0f;
        public bool RandomizeSide = true;
        public float SizeMin = 0.8f;
        public float SizeMax = 2;

        public float PositionRandomOffset = 0.2f;
    }

    [SerializeField] private Variant[] Variants;

    private static double[] variantChances;
    private static double variantChancesSum;
    private static Coroutine chanceRoutine;

    private static IEnumerator RChanceRoutine(GameObject _tempOwner, int _count)
    {
        variantChances = new double[_count];
        for (int i = variantChances.Length - 1; i >= 0; i--)
        {
            variantChances[i] = 1;
        }

        variantChancesSum = _count;

        yield return null;
        chanceRoutine = null;
        variantChances = null;
        variantChancesSum = 0;
        DestroyImmediate(_tempOwner);
    }


    public override float Init(Side _side)
    {
        if (Renderer == null) Reset();

        if (chanceRoutine == null)
        {
            var b = new GameObject();
            chanceRoutine = b.AddComponent<MonoBase>().StartCoroutine(RChanceRoutine(b, Variants.Length));
        }


        // Grows the shared weights when this billboard has more variants than the first caller of
        // the frame, with the new entries starting at 1.
        if (variantChances.Length < Variants.Length)
        {
            int oldCount = variantChances.Length;
            System.Array.Resize(ref variantChances, Variants.Length);
            for (int i = oldCount; i < variantChances.Length; i++) variantChances[i] = 1;
            variantChancesSum += Variants.Length - oldCount;
        }

        int chosenVariant = 0;
            double ownSum = 0;
            // Weighted pick over this billboard's own variants. With weights 1, 0.7, 1 the sum is
            // 2.7; a roll of 2.0 walks down from the last variant, val drops to 1.7, and index 2
            // is chosen.
            for (int i = 0; i < Variants.Length; i++) ownSum += variantChances[i];
            double cur = UnityEngine.Random.value * ownSum;
            double val = ownSum;
            for (int i = Variants.Length - 1; i >= 0; i--)
            {
                val -= variantChances[i];
                if (cur >= val)
                {
                    chosenVariant = i;
                    break;
                }
            }

            // Example: a weight of 1 becomes 0.7, and variantChancesSum drops by 0.3.
            var sub = variantChances[chosenVariant] * 0.7;
            variantChancesSum -= variantChances[chosenVariant] - sub;
            variantChances[chosenVariant] = sub;

        var variant = Variants[chosenVariant];
        // Without RandomizeSide the flip follows the side: odd sides (BackRight, FrontLeft) are
        // flipped.
        var xFlip = variant.RandomizeSide ? Choose(true, false) : (int) _side % 2 != 0;
        Trans.localScale = Vector3.one*variant.Scale;

        Trans.Translate(Vector3.one.RandomXZ(-variant.PositionRandomOffset, variant.PositionRandomOffset), Space.World);
        Renderer.sprite = variant.Sprite;
        Trans.rotation = new Quaternion(0, 0, 0, 0);
        Trans.Rotate(-30, -135, 0);
        Renderer.flipX = xFlip;

        // The returned length, between SizeMin and SizeMax, is how far ZoneBorder.DrawLine
        // advances before placing the next part.
        return Random.Range(variant.SizeMin,variant.SizeMax);
    }
}
