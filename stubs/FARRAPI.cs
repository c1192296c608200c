// Stand-in: FARR's plug-in API enums, with the values this plug-in answers with.

public enum E_WantFeaturesT { E_WantFeature_RegexSearch, E_WantFeature_FarSearch, E_WantFeature_FarSearchExtra }
public enum E_SearchStateT { E_SearchState_Stopped }
public enum E_ResultAvailableStateT { E_ResultAvailableState_None, E_ResultAvailableState_ItemResults }
public enum E_ResultPostProcessingT { E_ResultPostProcessing_None }
public enum E_EntryTypeT { E_EntryType_FILE }
