using System.Collections.Generic;

namespace MelleDor.Core.Pages
{
    /// <summary>
    /// A questionnaire of the practice, as the forms endpoint sends it
    /// ({"Id":1,"Title":"...","Header":"...","Active":true}). Questions is only filled by the
    /// endpoint of a single form.
    /// </summary>
    public class Form
    {
        public int Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The heading the form is listed under; forms with the same header form one group.
        /// </summary>
        public string Header { get; set; }

        public bool Active { get; set; }

        public List<FormQuestion> Questions { get; set; }
    }

    /// <summary>
    /// One question of a form: Type "choice" is answered by picking one of Choices, any other type
    /// by free text.
    /// </summary>
    public class FormQuestion
    {
        public const string TypeText = "text";
        public const string TypeChoice = "choice";

        public int Id { get; set; }

        public string Text { get; set; }

        public string Type { get; set; }

        public List<string> Choices { get; set; }

        /// <summary>
        /// The name the answer is sent under, e.g. "q3".
        /// </summary>
        public string ParameterName => "q" + Id;

        public bool IsChoice => Type == TypeChoice && Choices != null && Choices.Count > 0;
    }
}
