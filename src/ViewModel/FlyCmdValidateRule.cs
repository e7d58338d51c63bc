/*
 * A WPF validation rule for numeric text whose allowed range depends on Type: 0 accepts 0 to 1000,
 * 1 accepts 0 to 5000 and 2 accepts 2 to 100. The value is first converted to double for the range
 * check. Its text must then match IsNumber with scale 0, so only plain digits pass. A range
 * failure reports the localized text for Message, a format failure reports a fixed localized key,
 * and a conversion exception reports its own message. Null always fails; for any other Type, a
 * non-null value passes.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using SolteZo.Language;

namespace SolteZo.ViewModel
{
    internal class FlyCmdValidateRule : ValidationRule
    {
        public int Type { get; set; }
        /// <summary>
        /// A key passed to LanguageService.GetString when the range check fails, not the shown text
        /// itself.
        /// </summary>
        public string Message { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (Type == 0)//延时输出
            {
                if (value != null)
                {
                    try
                    {
                        double val = Convert.ToDouble(value);
                        if (val > 1000 || val < 0)
                        {
                            return new ValidationResult(false, LanguageService.GetString(Message));
                        }
                        // Checked after the range, so "12.5" passes the range test but fails here,
                        // because scale 0 allows digits only; "-3" fails on range first.
                        if (!IsNumber(value.ToString(), 0))//数字格式不正确
                        {
                            return new ValidationResult(false, LanguageService.GetString("Number format error"));
                        }
                    }
                    catch (Exception e)
                    {
                        return new ValidationResult(false, e.Message);
                    }
                }
            }
            else if (Type == 1)
            {
                if (value != null)
                {
                    try
                    {
                        double val = Convert.ToDouble(value);
                        if (val < 0 || val > 5000)
                        {
                            return new ValidationResult(false, LanguageService.GetString(Message));
                        }
                        if (!IsNumber(value.ToString(), 0))//数字格式不正确
                        {
                            return new ValidationResult(false, LanguageService.GetString("Number format error"));
                        }
                    }
                    catch (Exception e)
                    {
                        return new ValidationResult(false, e.Message);
                    }
                }
            }
            else if (Type == 2)
            {
                if (value != null)
                {
                    try
                    {
                        double val = Convert.ToDouble(value);
                        // The lower bound is 2 here, so "1" fails with Message even though it is a
                        // valid number.
                        if (val < 2 || val > 100)
                        {
                            return new ValidationResult(false, LanguageService.GetString(Message));
                        }
                        if (!IsNumber(value.ToString(), 0))//数字格式不正确
                        {
                            return new ValidationResult(false, LanguageService.GetString("Number format error"));
                        }
                    }
                    catch (Exception e)
                    {
                        return new ValidationResult(false, e.Message);
                    }
                }
            }

            // Non-null values reach this point only when no check above has failed.
            if (value == null)
                return new ValidationResult(false, "Value is none!");

            else
                return new ValidationResult(true, null);
        }

        /// <summary>
        /// With scale 0 the pattern is (^\d+$). With scale 2 it becomes (^\d+\.?\d{0,2}$), which
        /// matches "12.34" and "12." but not "12.345".
        /// </summary>
        public static bool IsNumber(string s, int scale)
        {
            string pattern = @"(^\d+";
            if (scale == 0)
            {
                pattern += "$)";
            }
            else if (scale > 0)
            {
                //此处如果设置为1位小数  ^\d+\.?\d{0,1}$
                pattern += @"\.?\d{0," + scale + "}$)";
            }
            return Regex.IsMatch(s, pattern);
        }
    }
}
