namespace PCOptimizer.Services;

/// <summary>
/// OneShot marks a command that is only run, with no applied state tracked for it.
/// </summary>
public record TweakItem(
    string Key,
    string Label,
    string Description,
    string Category,
    bool Applied,
    bool OneShot = false   // true = 실행만 하는 명령어 (적용 상태 추적 안 함)
);
