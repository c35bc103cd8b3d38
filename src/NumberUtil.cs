// A number that counts towards its new value over a short time and writes itself to a label.
using System;
using UnityEngine;

namespace TalvoVia
{
	public class NumberUtil
	{
		/// <summary>
		/// Seconds a change takes to count up or down to the new value.
		/// </summary>
		const float CHANGE_TIME = 0.5f;

		float mValue;
		float mFrom;
		float mElapsed;
		UILabel mLabel;

		eNumberFormat mFormat;
		float mMinValue;

		public float maxValue { get; private set; }
		public Action onFinished;

		public float currentValue { get; private set; }
		public bool inChange { get; private set; }

		public NumberUtil(float value, eNumberFormat format, float minValue, float maxValue)
		{
			mFormat = format;
			mMinValue = minValue;
			this.maxValue = maxValue;
			SetValueImmadiate(value);
		}

		/// <summary>
		/// The target, kept within the minimum and maxValue. A new target starts a count from the value
		/// shown now.
		/// </summary>
		public float value
		{
			get { return mValue; }
			set
			{
				value = Mathf.Clamp(value, mMinValue, maxValue);
				if (value == mValue)
					return;

				mValue = value;
				mFrom = currentValue;
				mElapsed = 0f;
				inChange = true;
			}
		}

		public UILabel uiLabel
		{
			get { return mLabel; }
			set
			{
				mLabel = value;
				RefreshLabel();
			}
		}

		public void SetValueImmadiate(float value)
		{
			mValue = Mathf.Clamp(value, mMinValue, maxValue);
			currentValue = mValue;
			inChange = false;
			RefreshLabel();
		}

		public void Update()
		{
			if (!inChange)
				return;

			mElapsed += Time.deltaTime;
			if (mElapsed >= CHANGE_TIME)
			{
				currentValue = mValue;
				inChange = false;
			}
			else
				currentValue = Mathf.Lerp(mFrom, mValue, mElapsed / CHANGE_TIME);

			RefreshLabel();

			if (!inChange && onFinished != null)
				onFinished();
		}

		void RefreshLabel()
		{
			if (mLabel == null)
				return;

			switch (mFormat)
			{
				case eNumberFormat.Value:
					mLabel.text = Localization.GetNumberText((int)currentValue);
					break;
				case eNumberFormat.ValueSlash:
					mLabel.text = string.Format("{0}/{1}", Localization.GetNumberText((int)currentValue), Localization.GetNumberText((int)maxValue));
					break;
				case eNumberFormat.Time:
					mLabel.text = Localization.GetTimeText((int)currentValue);
					break;
				case eNumberFormat.Percent:
					mLabel.text = string.Format("{0}%", (int)(currentValue * 100f));
					break;
				default:
					mLabel.text = currentValue.ToString();
					break;
			}
		}

		/// <summary>
		/// The target value as text, in whole units.
		/// </summary>
		public override string ToString()
		{
			return Localization.GetNumberText((int)mValue);
		}

		/// <summary>
		/// The target value, as whole units.
		/// </summary>
		public static implicit operator int(NumberUtil number)
		{
			return (int)number.mValue;
		}
	}
}
