// MonoSingleton<T> stands in Platform.Utility; the files that derive from it or call it by its
// short name reach it through this import.
global using Platform.Utility;

// ReqNumeric's requirements name their comparison OPERATOR_TYPE; it is the same set of operators
// as the game actions' numeric conditions.
global using OPERATOR_TYPE = ActionConditionNumeric.OperatorType;
