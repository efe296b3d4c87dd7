// Loaded first by Load.ashx on every page that loads scripts through it.
// A row's score details (ScoreQryDetail.aspx, StuRes.aspx): the answer sheet's problems and scores.
function queryScores(sheetId, show) { window.open('/ScoreByStudent.aspx?AnswerSheetID=' + sheetId); }
