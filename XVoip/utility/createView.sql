CREATE VIEW AASTRA_SoftKeys_xml_Status AS
SELECT AASTRA_Phones.IP, AASTRA_SoftKeys.SoftKeyName, AASTRA_SoftKeys.Status, AASTRA_SoftKeys.NewStatus
FROM AASTRA_SoftKeys INNER JOIN AASTRA_Phones ON AASTRA_SoftKeys.MAC = AASTRA_Phones.MAC
WHERE AASTRA_SoftKeys.SoftKeyType = 'xml' AND AASTRA_SoftKeys.Status <> AASTRA_SoftKeys.NewStatus;
