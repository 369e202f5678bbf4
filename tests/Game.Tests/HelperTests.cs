/*
 * Covers the small helpers on their own, without starting a game. These are string formatting, a
 * tween that plays forward and then back, two slider kinds, the random animator components and the
 * animator resetter. Time passes through Engine.Wait and Engine.Step, and the asserts read values
 * back from the components.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

public class HelperTests : EngineTest {
    [Fact]
    public void StringUtilsFormatsPricesHashesAndEscapesUrls() {
        // Digits are grouped in threes from the right with spaces. Numbers under 1000 stay
        // unchanged.
        Assert.Equal("1 234 567", StringUtils.formatPrice(1234567));
        Assert.Equal("5 007", StringUtils.formatPrice(5007));
        Assert.Equal("42", StringUtils.formatPrice(42));
        // The result is a 32-digit lower-case hex digest.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", StringUtils.Md5Sum("ab", "c"));
        // A space becomes %20 and an ampersand becomes %26.
        Assert.Equal("a%20b%26c", StringUtils.EscapeURL("a b&c"));
    }

    [Fact]
    public void FloatLinearTweenerPlaysForwardThenBackAndReportsEachFinish() {
        var tweener = new GameObject("tween").AddComponent<FloatLinearTweener>();
        var applied = new List<float>();
        var finished = new List<bool>();
        tweener.Set(0, 0, 1, 2, 1, applied.Add, direction => {
            finished.Add(direction);
            // The finish callback gets true at the end of the forward play and starts the reverse
            // from inside the callback.
            if (direction) tweener.PlayReverse();
        });

        tweener.PlayForward();
        Engine.Wait(0.6f);
        // The forward play ends within 0.6 s having applied 1. The reverse then ends within the
        // next 1.1 s, reporting false, with value back at 0 and done set.
        Assert.Equal(new[] { true }, finished);
        Assert.Equal(1f, applied.Max());

        Engine.Wait(1.1f);
        Assert.Equal(new[] { true, false }, finished);
        Assert.Equal(0f, tweener.value);
        Assert.True(tweener.done);
    }

    [Fact]
    public void SlidersShowTheirValue() {
        var parent = new GameObject("bar", typeof(RectTransform));
        var fill = new GameObject("fill", typeof(RectTransform)).GetComponent<RectTransform>();
        fill.SetParent(parent.transform);
        // The starting width of 200 is what the slider treats as full, so a value of 0.25 gives
        // 200 × 0.25 = 50.
        fill.sizeDelta = new Vector2(200, 20);
        var slider = parent.AddComponent<MainSlider>();
        slider.Image = fill;

        slider.value = 0.25f;
        Assert.Equal(new Vector2(50, 20), fill.sizeDelta);
        slider.SetAnimated(1f, 0.5f);
        Engine.Wait(0.6f);
        Assert.Equal(new Vector2(200, 20), fill.sizeDelta);

        var exp = parent.AddComponent<ExpSlider>();
        exp.fillImage = parent.AddComponent<Image>();
        // A value above 1 is clamped, so the fill amount stays at 1.
        exp.value = 1.4f;
        Assert.Equal(1f, exp.fillImage.fillAmount);
    }

    [Fact]
    public void RandomAnimatorsDriveTheAnimator() {
        var go = new GameObject("random", typeof(Animator));
        go.AddComponent<RandomAnimator>();
        // The crowd prefab comes from JSON: an Animator plus a controller with an empty myAnimator
        // and a timeDelay of 1.
        var view = (GameObject)AssetReader.Read("crowd", "{ \"name\": \"crowd\", \"components\": [ { \"type\": \"Animator\" }, { \"type\": \"RandomAnimatorController\", \"myAnimator\": \"\", \"timeDelay\": 1 } ] }");
        var crowd = Object.Instantiate(view);

        // The wait of 4.5 s lets several delays of 1 s pass, so both components have driven their
        // animators.
        Engine.Wait(4.5f);

        var animator = go.GetComponent<Animator>();
        Assert.Contains(animator.parameters, p => p.name == "switch" && p.type == AnimatorControllerParameterType.Trigger);
        Assert.InRange(animator.GetFloat("random"), 0f, 1f);
        var state = crowd.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        // The crowd's animator must be in one of the states named "1" to "4".
        Assert.Contains(new[] { "1", "2", "3", "4" }, s => state.IsName(s));
    }

    [Fact]
    public void AnimatorResetterRestoresThePoseAndKeepsParametersAcrossDisable() {
        var go = new GameObject("animated", typeof(Animator));
        var child = new GameObject("arm").transform;
        child.SetParent(go.transform);
        var animator = go.GetComponent<Animator>();
        go.AddComponent<AnimatorResetter>().Animator = animator;
        animator.SetFloat("speed", 3f);
        // One step lets the resetter record the pose before the child is moved.
        Engine.Step();

        child.localPosition = new Vector3(4, 0, 0);
        go.SetActive(false);
        // Disabling the object puts the child back where it was recorded.
        Assert.Equal(Vector3.zero, child.localPosition);

        go.SetActive(true);
        // Parameters set before the disable survive the re-enable.
        Assert.Equal(3f, animator.GetFloat("speed"));
    }
}
