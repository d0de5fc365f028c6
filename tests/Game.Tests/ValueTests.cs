/*
 * Checks value widgets, driven directly or over simulated frames. Covered widgets are a buy/bet
 * slider that snaps to steps and caps at the player's money, a raise slider with banded step sizes
 * and chip highlights, counting labels, progress bars and fill sprites. The builder helpers
 * assemble each component's child objects before the tests use them. The last test checks which
 * events reach Lua callbacks and with what argument.
 */
using System.Reflection;
using Framework;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ValueTests : AppTest
    {
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        static UISliderValue ValueSlider()
        {
            var go = new GameObject("BuySlider");
            var slider = go.AddComponent<UISliderValue>();
            // The label sits under its own background so the tests can check the background's z: 0
            // while shown, 100000 once the value reaches the cap.
            slider.goValue = Child(go, "ValueBg");
            slider.lbValue = Child(slider.goValue, "Label").AddComponent<UILabel>();
            slider.goMax = Child(go, "Max");
            return slider;
        }

        static UISpriteFillProgress Countdown()
        {
            var go = new GameObject("Countdown");
            go.AddComponent<UISprite>();
            var progress = go.AddComponent<UISpriteFillProgress>();
            // The fill direction is a private field, so it is set through reflection. Backward
            // makes the bar start full and drain.
            typeof(UISpriteFill).GetField("type", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(progress, UISpriteFill.FillType.Backward);
            return progress;
        }

        [Fact]
        public void SliderValueShowsBuyStepsUpToThePlayersMoneyAndBetSlices()
        {
            UISliderValue value = ValueSlider();
            UISlider slider = value.GetComponent<UISlider>();
            Transform bg = value.goValue.transform;

            // Buy in 1000 steps between 1000 and 5000 with 3000 in hand: just above 0 is already one step.
            value.SetRange(1000, 5000, 3000, 0);
            Assert.Equal("2,000", value.lbValue.text);
            Assert.Equal(0f, bg.localPosition.z);
            Assert.False(value.goMax.activeSelf);
            // 5000 is clamped to the 3000 in hand. That is halfway from 1000 to 5000, so the
            // slider reads 0.5, and reaching the cap pushes the background back and shows Max.
            value.SetValue(5000);
            Assert.Equal(0.5f, slider.value);
            Assert.Equal("3,000", value.lbValue.text);
            Assert.Equal(100000f, bg.localPosition.z);
            Assert.True(value.goMax.activeSelf);

            // Bet: a span of 100000 is 20 slices of 5000.
            value.SetRange(1000, 101000, 101000, 1);
            Assert.Equal("1,000", value.lbValue.text);
            // 0.37 of the 100000 span is 37000, which rounds down to seven whole 5000 slices: 1000
            // + 35000 = 36,000.
            slider.value = 0.37f;
            Assert.Equal("36,000", value.lbValue.text);
            Assert.False(value.goMax.activeSelf);
        }

        [Fact]
        public void SliderRangeStepsThroughItsBandsLightsChipsAndPlaysAllInAtTheTop()
        {
            var go = new GameObject("RaiseSlider");
            go.SetActive(false);
            var range = go.AddComponent<UISliderRange>();
            range.lbValue = Child(go, "Value").AddComponent<UILabel>();
            range.goMax = Child(go, "Max");
            var allin = range.goMax.AddComponent<Animator>();
            range.transChips = new Transform[6];
            for (int i = 0; i < 6; i++)
            {
                GameObject chip = Child(go, "Chip" + i);
                chip.AddComponent<UISprite>();
                chip.AddComponent<UISpriteAnimation>();
                range.transChips[i] = chip.transform;
            }
            go.SetActive(true);
            UISlider slider = go.GetComponent<UISlider>();
            string At(float v)
            {
                slider.value = v;
                return range.lbValue.text;
            }

            range.SetRange(1000, 3000, 100, null);
            // A 2000 span in steps of 100 is 20 intervals, hence 21 slider steps. Half of them is
            // 2,000.
            Assert.Equal(21, slider.numberOfSteps);
            Assert.Equal("1,000", range.lbValue.text);
            Assert.Equal("2,000", At(0.5f));
            range.SetRange(1000, 9000, 100, null);
            // Here there are 50 intervals. 10 intervals reach 2,000 and 12 reach 2,400, so each
            // step past 2,000 adds 200.
            Assert.Equal(51, slider.numberOfSteps);
            Assert.Equal("2,000", At(10 / 50f));
            Assert.Equal("2,400", At(12 / 50f));
            range.SetRange(0, 100000, 100, null);
            // Over 0..100000 the step size grows by band: 10 intervals reach 1,000, 20 reach 3,000
            // and 35 reach 51,500.
            Assert.Equal("1,000", At(10 / 50f));
            Assert.Equal("3,000", At(20 / 50f));
            Assert.Equal("51,500", At(35 / 50f));

            // At the current value, chips 0 to 2 show sliderchip_12 at z 0, and the other chips
            // sit back at z 100000 with no sprite.
            for (int i = 0; i < 6; i++)
            {
                Assert.Equal(i < 3 ? "sliderchip_12" : null, range.transChips[i].GetComponent<UISprite>().spriteName);
                Assert.Equal(i < 3 ? 0f : 100000f, range.transChips[i].localPosition.z);
            }
            Transform lit = range.transChips[3];
            Assert.False(lit.GetComponent<UISpriteAnimation>().enabled);
            // After 0.15s the fourth chip comes forward with its animation enabled.
            EngineLoop.Run(0.15f);
            Assert.Equal(0f, lit.localPosition.z);
            Assert.True(lit.GetComponent<UISpriteAnimation>().enabled);

            Assert.False(range.goMax.activeSelf);
            // At the top the label moves back in z, Max shows and its animator plays Ani_allin.
            At(1f);
            Assert.Equal(100000f, range.lbValue.transform.localPosition.z);
            Assert.True(range.goMax.activeSelf);
            Assert.Equal("Ani_allin", allin.playedState);

            // Without a value label or a minimum step, the top band still gives a value.
            var bare = new GameObject("Bare").AddComponent<UISliderRange>();
            // With no label and a minimum step of 0, half of this 3000 range reads 500, not 1500.
            bare.SetRange(0, 3000, 0, null);
            bare.GetComponent<UISlider>().value = 0.5f;
            Assert.Equal(500, bare.GetValue());
        }

        /// <summary>
        /// Halfway through a 1s count to 1234 every format shows 627. Placeholder pads the
        /// comma-formatted number to the mask's six characters, so 1,234 becomes 01,234.
        /// </summary>
        [Theory]
        [InlineData(UILbNumAnim.NumberType.ByComma, null, "627", "1,234")]
        [InlineData(UILbNumAnim.NumberType.Placeholder, "000000", "000627", "01,234")]
        [InlineData(UILbNumAnim.NumberType.Prefix, "x", "x627", "x1,234")]
        [InlineData(UILbNumAnim.NumberType.Default, null, "627", "1234")]
        public void NumberCountsToItsTargetOverTheDuration(UILbNumAnim.NumberType type, string placeholder, string half, string end)
        {
            var anim = new GameObject("Coins").AddComponent<UILbNumAnim>();
            UILabel label = anim.GetComponent<UILabel>();
            Assert.Equal("0", label.text);
            anim.numberType = type;
            anim.placeholder = placeholder;
            anim.targetNumber = 1234;
            anim.duration = 1f;
            EngineLoop.Run(0.5f);
            Assert.Equal(half, label.text);
            EngineLoop.Run(0.5f);
            Assert.Equal(end, label.text);
        }

        [Fact]
        public void ProgressPlaysToItsValueAndWrapsPastFullWhenAlwaysForward()
        {
            var fill = new GameObject("Exp").AddComponent<UIProgressFillAmount>();
            UIProgressBar bar = fill.GetComponent<UIProgressBar>();
            // Plays from 0 to 0.6 over 1s, so half time shows 0.3. The component disables itself
            // when done.
            fill.Play(1f, 0.6f, true);
            EngineLoop.Run(0.5f);
            Assert.Equal(0.3f, bar.value, 2);
            EngineLoop.Run(0.6f);
            Assert.Equal(0.6f, bar.value);
            Assert.False(fill.enabled);

            fill.isAlwaysForward = true;
            // Always-forward play from 0.6 to 0.2 wraps past full, a distance of 0.6. Halfway is
            // 0.9, and it ends exactly at 0.2.
            fill.Play(1f, 0.2f, false);
            EngineLoop.Run(0.5f);
            Assert.Equal(0.9f, bar.value, 2);
            EngineLoop.Run(0.6f);
            Assert.Equal(0.2f, bar.value);
        }

        [Fact]
        public void SpriteFillFillsForwardFromEnableAndCountsDownBackwardThroughTheStageColours()
        {
            var go = new GameObject("Timer");
            go.SetActive(false);
            UISprite sprite = go.AddComponent<UISprite>();
            var fill = go.AddComponent<UISpriteFill>();
            // Play settings are set while the object is inactive, so enabling it starts a 2s fill
            // from 0.
            fill.playOnAwake = true;
            fill.playDurationOnAwake = 2f;
            go.SetActive(true);
            Assert.Equal(0f, sprite.fillAmount);
            EngineLoop.Run(1f);
            Assert.Equal(0.5f, sprite.fillAmount, 2);
            EngineLoop.Run(1.1f);
            Assert.Equal(1f, sprite.fillAmount);

            UISpriteFillProgress countdown = Countdown();
            UISprite bar = countdown.GetComponent<UISprite>();
            // Backward starts full. Over 1s the colour moves from green through yellow to red, and
            // at empty the alpha also drops to 0.
            countdown.StartProgress(1f, null);
            Assert.Equal(1f, bar.fillAmount);
            EngineLoop.Frame();
            Assert.Equal(new Color(0.1f, 1f, 0f, 1f), bar.color);
            EngineLoop.Run(0.5f);
            Assert.Equal(new Color(1f, 1f, 0f, 1f), bar.color);
            EngineLoop.Run(0.3f);
            Assert.Equal(new Color(1f, 0.1f, 0f, 1f), bar.color);
            EngineLoop.Run(0.3f);
            Assert.Equal(0f, bar.fillAmount);
            Assert.Equal(new Color(1f, 0.1f, 0f, 0f), bar.color);
        }

        [Fact]
        public void SpriteFillAmountFillsFromItsStartOverTheGivenTime()
        {
            UISprite bar = new GameObject("Think").AddComponent<UISprite>();
            var fill = bar.gameObject.AddComponent<UISpriteFillAmount>();
            // From 0.25, filling at one unit per second reaches 0.75 after 0.5s and stops at 1.
            fill.StartFillAmountAnim(0.25f, 1f);
            EngineLoop.Run(0.5f);
            Assert.Equal(0.75f, bar.fillAmount, 2);
            EngineLoop.Run(0.5f);
            Assert.Equal(1f, bar.fillAmount);
            fill.StartFillAmountAnim(1f, 2f);
            EngineLoop.Run(1f);
            Assert.Equal(0.5f, bar.fillAmount, 2);
        }

        [Fact]
        public void LuaHearsTheSliderEndsTheProgressEndAndEachCountdownStage()
        {
            StartApp();
            LuaFunction Say(string what) => Manager<LuaManager>().DoString<LuaFunction>("return function(a) XDebug.Log('" + what + " ' .. tostring(a)) end");

            UISliderValue value = ValueSlider();
            // The end callback fires only when the value reaches the maximum, passing true; 50000
            // below it logs nothing.
            value.SetLuaFunCall(Say("end"));
            value.SetRange(1000, 101000, 101000, 1);
            value.SetValue(50000);
            Assert.False(Logged("end"));
            value.SetValue(101000);
            Assert.True(Logged("Log: end true"));

            var range = new GameObject("RaiseSlider").AddComponent<UISliderRange>();
            range.lbValue = range.gameObject.AddComponent<UILabel>();
            // SetRange calls the Lua function at once with no argument, so it logs nil.
            range.SetRange(0, 1000, 100, Say("range"));
            Assert.True(Logged("Log: range nil"));

            var fill = new GameObject("Exp").AddComponent<UIProgressFillAmount>();
            fill.SetLuaFunc(Say("filled"));
            // Fires once, after the 1s play ends, with no argument.
            fill.Play(0.5f, 1f, true);
            EngineLoop.Run(0.4f);
            Assert.False(Logged("filled"));
            EngineLoop.Run(0.2f);
            Assert.Single(logs.FindAll(l => l == "Log: filled nil"));

            UISpriteFillProgress countdown = Countdown();
            countdown.StartProgress(1f, Say("stage"));
            EngineLoop.Run(1.2f);
            // The first countdown reported stages 1 to 4. Restarting with 0 and a new callback
            // produced no further log.
            countdown.StartProgress(0f, Say("again"));
            EngineLoop.Run(0.1f);
            Assert.Equal(new[] { "Log: stage 1", "Log: stage 2", "Log: stage 3", "Log: stage 4" }, logs.FindAll(l => l.Contains("stage") || l.Contains("again")));
        }
    }
}
