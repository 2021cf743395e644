using System.Windows;

namespace QuranTeachingApp.Services;

/// <summary>
/// The program's texts. The program is Arabic only, so there is one table and no switch.
/// </summary>
public class LanguageService
{
    public static LanguageService Instance { get; } = new();

    /// <summary>
    /// The four attendance statuses are stored in the database as these texts, and ReportsPage
    /// counts them by the same words.
    /// </summary>
    private readonly Dictionary<string, string> _strings = new()
    {
        ["Error"] = "خطأ",
        ["MsgError"] = "خطأ",
        ["Success"] = "نجاح",
        ["Info"] = "معلومات",
        ["MsgSaveSuccess"] = "تم الحفظ بنجاح",
        ["MsgDeleteSuccess"] = "تم الحذف بنجاح",
        ["MsgDeleteConfirm"] = "هل أنت متأكد من الحذف؟",
        ["FillRequiredFields"] = "الرجاء ملء جميع الحقول المطلوبة",
        ["ConfirmDelete"] = "تأكيد الحذف",
        ["BtnSave"] = "حفظ",
        ["BtnDelete"] = "حذف",
        ["SelectTeacher"] = "الرجاء اختيار معلم",
        ["SelectStudent"] = "الرجاء اختيار طالب",
        ["NoStudentSelected"] = "لم يتم اختيار طالب",
        ["MemorizationSurahs"] = "سجل حفظ",
        ["MemorizationInProgress"] = "قيد الحفظ",
        ["LessonSaved"] = "تم حفظ الدرس بنجاح",
        ["LessonEdit"] = "تعديل الدرس",
        ["EditTeacher"] = "تعديل بيانات المعلم",
        ["EditClass"] = "تعديل الفصل",
        ["DeleteLesson"] = "حذف الدرس",
        ["DeleteClass"] = "حذف الفصل",
        ["ClassSaved"] = "تم حفظ الفصل بنجاح",
        ["ColumnFirstName"] = "الاسم الأول",
        ["ColumnLastName"] = "اسم العائلة",
        ["StatusPresent"] = "حاضر",
        ["StatusAbsent"] = "غائب",
        ["StatusExcused"] = "غائب بعذر",
        ["StatusLate"] = "متأخر"
    };

    private LanguageService()
    {
    }

    /// <summary>
    /// An unknown key comes back as the key itself.
    /// </summary>
    public string GetString(string key) => _strings.TryGetValue(key, out var text) ? text : key;

    public FlowDirection GetFlowDirection() => FlowDirection.RightToLeft;
}
