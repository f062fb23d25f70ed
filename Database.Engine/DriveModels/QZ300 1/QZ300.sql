-- Sample drive model QZ300, platform 1 (a made-up drive): the tables of the drive model database
-- and the rows the database engine reads. The build turns this script into QZ300.SDF (a SQLite
-- file) in DriveModels/QZ300 1/ beside the assemblies. The parameter names used here (block
-- parameters, CON/CONMON and status parameters) are the ones of the parameter table that the
-- parameter-library stand-in reads beside this database.

CREATE TABLE AnalogOutputs (
    Id integer NOT NULL PRIMARY KEY,
    ParameterId int,
    SelectValueString nvarchar(4000),
    SelectValueOrder integer NOT NULL,
    IsActive bit NOT NULL,
    FOREIGN KEY (ParameterId) REFERENCES Parameters (Id)
);
CREATE TABLE AnalogOutputParameterRelationships (
    Id integer NOT NULL PRIMARY KEY,
    AnalogOutputId integer NOT NULL,
    ParameterId int NOT NULL,
    FOREIGN KEY (AnalogOutputId) REFERENCES AnalogOutputs (Id),
    FOREIGN KEY (ParameterId) REFERENCES Parameters (Id)
);
CREATE TABLE BitParameterInfos (
    Id int NOT NULL PRIMARY KEY,
    BlockParameterRelationshipId int NOT NULL,
    BitParameterName nvarchar(4000),
    BitMask nvarchar(4000),
    DescriptionId int NOT NULL,
    FOREIGN KEY (BlockParameterRelationshipId) REFERENCES BlockParameterRelationships (Id),
    FOREIGN KEY (DescriptionId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE BitParameterSelectValues (
    Id int NOT NULL PRIMARY KEY,
    BitParameterInfoId int,
    BitSelectionOrder int,
    BitSelectionValue nvarchar(4000),
    DescriptionId int NOT NULL,
    FOREIGN KEY (BitParameterInfoId) REFERENCES BitParameterInfos (Id),
    FOREIGN KEY (DescriptionId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE BlockPairGroups (
    Id int NOT NULL PRIMARY KEY,
    BlockPairGroup nvarchar(4000)
);
CREATE TABLE BlockParameterRelationships (
    Id int NOT NULL PRIMARY KEY,
    BlockId int NOT NULL,
    ParameterId int NOT NULL,
    BlockOneUseWhenGreaterThanZero bit NOT NULL,
    ParameterHidden bit NOT NULL,
    HiddenSetValue int,
    AnalogOutputAssignable bit NOT NULL,
    AnalogOutputValue int,
    FOREIGN KEY (BlockId) REFERENCES Blocks (Id),
    FOREIGN KEY (ParameterId) REFERENCES Parameters (Id)
);
CREATE TABLE Blocks (
    Id int NOT NULL PRIMARY KEY,
    DisplayName nvarchar(4000),
    DescriptionId int NOT NULL,
    RequiresProMode bit NOT NULL,
    UseOnce bit NOT NULL,
    BitNumber int NOT NULL,
    BitParm int,
    BlockTabId int NOT NULL,
    BlockOrder int NOT NULL,
    GraphicOneTextLineOne nvarchar(4000),
    GraphicOneTextLineTwo nvarchar(4000),
    GraphicTwoTextLineOne nvarchar(4000),
    GraphicTwoTextLineTwo nvarchar(4000),
    BlockPairGroupId int,
    IsCommentSynced bit NOT NULL,
    GraphicOne nvarchar(4000),
    GraphicTwo nvarchar(4000),
    IsActive bit NOT NULL,
    BlockSubTabId int NOT NULL,
    DescriptionDetailsID int NOT NULL,
    HelpFileLink nvarchar(4000),
    SimulatedInputEnabled bit NOT NULL,
    FOREIGN KEY (BlockPairGroupId) REFERENCES BlockPairGroups (Id),
    FOREIGN KEY (BlockTabId) REFERENCES BlockTabs (Id),
    FOREIGN KEY (BlockSubTabId) REFERENCES BlockSubTabs (Id),
    FOREIGN KEY (DescriptionId) REFERENCES TextResourceKeys (Id),
    FOREIGN KEY (DescriptionDetailsID) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE BlockSubTabs (
    Id int NOT NULL PRIMARY KEY,
    BlockTabId int NOT NULL,
    TextId int NOT NULL,
    OrderId int NOT NULL,
    FOREIGN KEY (BlockTabId) REFERENCES BlockTabs (Id),
    FOREIGN KEY (TextId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE BlockTabs (
    Id int NOT NULL PRIMARY KEY,
    TextId int NOT NULL,
    Red int NOT NULL,
    Green int NOT NULL,
    Blue int NOT NULL,
    TabType int NOT NULL,
    OrderId int NOT NULL,
    FOREIGN KEY (TextId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE Languages (
    Id int NOT NULL PRIMARY KEY,
    Name nvarchar(4000),
    CultureCode nvarchar(4000)
);
CREATE TABLE Parameters (
    Id int NOT NULL PRIMARY KEY,
    ParameterName nvarchar(4000),
    DescriptionDetailsId int,
    FOREIGN KEY (DescriptionDetailsId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE Ports (
    Id int NOT NULL PRIMARY KEY,
    PortValue int NOT NULL,
    BlockId int NOT NULL,
    PortTypeId int NOT NULL,
    PortNumber int NOT NULL,
    DescriptionId int NOT NULL,
    DescriptionDetailsId int,
    FOREIGN KEY (BlockId) REFERENCES Blocks (Id),
    FOREIGN KEY (PortTypeId) REFERENCES PortTypes (Id),
    FOREIGN KEY (DescriptionId) REFERENCES TextResourceKeys (Id),
    FOREIGN KEY (DescriptionDetailsId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE PortTypes (
    Id int NOT NULL PRIMARY KEY,
    ConnectionTypeName nvarchar(4000)
);
CREATE TABLE ScanTimeConnectionLimits (
    Id int NOT NULL PRIMARY KEY,
    SelectValue int NOT NULL,
    NumberOfConnections int NOT NULL,
    DescriptionId int NOT NULL,
    AvailableInStandard bit NOT NULL,
    SingleStepMultiplier int NOT NULL,
    FOREIGN KEY (DescriptionId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE SpecialConnectionInfoes (
    Id int NOT NULL PRIMARY KEY,
    SpecialConnectionTypeId int NOT NULL,
    WriteConnectionValue int,
    ReadConnectionValue int,
    FOREIGN KEY (SpecialConnectionTypeId) REFERENCES SpecialConnectionInfoTypes (Id)
);
CREATE TABLE SpecialConnectionInfoTypes (
    Id int NOT NULL PRIMARY KEY,
    Name nvarchar(4000)
);
CREATE TABLE SpecialParameterStatuses (
    Id int NOT NULL PRIMARY KEY,
    UniqueKey nvarchar(4000),
    Description nvarchar(4000),
    ParameterId nvarchar(4000),
    RegisterNo int,
    SpecialAccess bit NOT NULL
);
CREATE TABLE SystemIdentifications (
    Id integer NOT NULL PRIMARY KEY,
    UniqueKey nvarchar(4000),
    Description nvarchar(4000),
    Value nvarchar(4000),
    DescriptionId int,
    FOREIGN KEY (DescriptionId) REFERENCES TextResourceKeys (Id)
);
CREATE TABLE TextResourceKeys (
    Id int NOT NULL PRIMARY KEY,
    Name nvarchar(4000),
    Description nvarchar(4000)
);
CREATE TABLE TextResourceValues (
    Id int NOT NULL PRIMARY KEY,
    KeyId int NOT NULL,
    LanguageId int NOT NULL,
    Value nvarchar(4000),
    FOREIGN KEY (LanguageId) REFERENCES Languages (Id),
    FOREIGN KEY (KeyId) REFERENCES TextResourceKeys (Id)
);

INSERT INTO Languages (Id, Name, CultureCode) VALUES
    (1, 'English', 'en-US'),
    (2, 'Japanese', 'ja-JP');

INSERT INTO TextResourceKeys (Id, Name, Description) VALUES
    (101, 'Tab_InputsOutputs', NULL), (102, 'Tab_Functions', NULL), (103, 'Tab_Subroutines', NULL),
    (111, 'SubTab_Digital', NULL), (112, 'SubTab_Analog', NULL), (113, 'SubTab_Logic', NULL),
    (114, 'SubTab_Math', NULL), (115, 'SubTab_Subroutines', NULL),
    (201, 'Block_DigitalInput', NULL), (202, 'Block_DigitalOutput', NULL), (203, 'Block_AnalogInput', NULL),
    (204, 'Block_AnalogOutput', NULL), (205, 'Block_And', NULL), (206, 'Block_OnDelayTimer', NULL),
    (207, 'Block_Add', NULL), (208, 'Block_Compare', NULL), (209, 'Block_Counter', NULL),
    (251, 'Block_DigitalInput_Details', NULL), (252, 'Block_DigitalOutput_Details', NULL),
    (253, 'Block_AnalogInput_Details', NULL), (254, 'Block_AnalogOutput_Details', NULL),
    (255, 'Block_And_Details', NULL), (256, 'Block_OnDelayTimer_Details', NULL),
    (257, 'Block_Add_Details', NULL), (258, 'Block_Compare_Details', NULL), (259, 'Block_Counter_Details', NULL),
    (301, 'Port_InputState', NULL), (302, 'Port_OutputCommand', NULL), (303, 'Port_InputLevel', NULL),
    (304, 'Port_OutputLevel', NULL), (305, 'Port_InputA', NULL), (306, 'Port_InputB', NULL),
    (307, 'Port_Result', NULL), (308, 'Port_Trigger', NULL), (309, 'Port_DelayedOutput', NULL),
    (310, 'Port_AddendA', NULL), (311, 'Port_AddendB', NULL), (312, 'Port_Sum', NULL),
    (313, 'Port_Value', NULL), (314, 'Port_CompareResult', NULL), (315, 'Port_CountInput', NULL),
    (316, 'Port_Count', NULL),
    (351, 'Port_InputState_Details', NULL), (352, 'Port_OutputCommand_Details', NULL),
    (353, 'Port_InputLevel_Details', NULL), (354, 'Port_OutputLevel_Details', NULL),
    (357, 'Port_Result_Details', NULL), (358, 'Port_Trigger_Details', NULL),
    (359, 'Port_DelayedOutput_Details', NULL), (362, 'Port_Sum_Details', NULL),
    (363, 'Port_Value_Details', NULL), (364, 'Port_CompareResult_Details', NULL),
    (401, 'Parameter_H1-01', NULL), (402, 'Parameter_H1-02', NULL), (403, 'Parameter_H2-01', NULL),
    (404, 'Parameter_H3-01', NULL), (405, 'Parameter_H3-02', NULL), (406, 'Parameter_H4-01', NULL),
    (407, 'Parameter_H4-02', NULL), (408, 'Parameter_H4-04', NULL), (409, 'Parameter_H4-05', NULL),
    (410, 'Parameter_Q5-01', NULL), (411, 'Parameter_Q6-01', NULL), (412, 'Parameter_Q6-02', NULL),
    (413, 'Parameter_Q7-01', NULL),
    (501, 'Bit_Comparison', NULL), (502, 'Bit_Hysteresis', NULL), (503, 'Bit_Inversion', NULL),
    (511, 'Bit_GreaterThan', NULL), (512, 'Bit_LessThan', NULL), (513, 'Bit_Equal', NULL),
    (514, 'Bit_Disabled', NULL), (515, 'Bit_Enabled', NULL), (516, 'Bit_Normal', NULL), (517, 'Bit_Inverted', NULL),
    (601, 'HelpFile', NULL),
    (611, 'ConnectionMethod_Ethernet', NULL), (612, 'ConnectionMethod_Rs485', NULL),
    (613, 'ConnectionMethod_Usb', NULL), (614, 'ConnectionMethod_Simulation', NULL),
    (701, 'ScanTime_2ms', NULL), (702, 'ScanTime_4ms', NULL), (703, 'ScanTime_8ms', NULL);

INSERT INTO TextResourceValues (Id, KeyId, LanguageId, Value) VALUES
    (101, 101, 1, 'Inputs and Outputs'), (102, 102, 1, 'Functions'), (103, 103, 1, 'Subroutines'),
    (111, 111, 1, 'Digital'), (112, 112, 1, 'Analog'), (113, 113, 1, 'Logic'), (114, 114, 1, 'Math'),
    (115, 115, 1, 'Subroutines'),
    (201, 201, 1, 'Digital Input'), (202, 202, 1, 'Digital Output'), (203, 203, 1, 'Analog Input'),
    (204, 204, 1, 'Analog Output'), (205, 205, 1, 'AND'), (206, 206, 1, 'On-Delay Timer'),
    (207, 207, 1, 'Add'), (208, 208, 1, 'Compare'), (209, 209, 1, 'Counter'),
    (251, 251, 1, 'State of multi-function input terminal S1'),
    (252, 252, 1, 'Drives multi-function output terminal M1'),
    (253, 253, 1, 'Level of analog input terminal A1'),
    (254, 254, 1, 'Sends a value to analog output terminal AM or FM'),
    (255, 255, 1, 'On when both inputs are on'),
    (256, 256, 1, 'Turns on after the trigger has been on for the delay time'),
    (257, 257, 1, 'Sum of two values'),
    (258, 258, 1, 'Compares a value with the compare level'),
    (259, 259, 1, 'Counts rising edges'),
    (301, 301, 1, 'Input state'), (302, 302, 1, 'Output command'), (303, 303, 1, 'Input level'),
    (304, 304, 1, 'Output level'), (305, 305, 1, 'Input A'), (306, 306, 1, 'Input B'),
    (307, 307, 1, 'Result'), (308, 308, 1, 'Trigger'), (309, 309, 1, 'Delayed output'),
    (310, 310, 1, 'Addend A'), (311, 311, 1, 'Addend B'), (312, 312, 1, 'Sum'),
    (313, 313, 1, 'Value'), (314, 314, 1, 'Compare result'), (315, 315, 1, 'Count input'),
    (316, 316, 1, 'Count'),
    (351, 351, 1, 'On while terminal S1 is closed'), (352, 352, 1, 'Closes terminal M1 while on'),
    (353, 353, 1, 'Terminal A1 level in 0.1 %'), (354, 354, 1, 'Level sent to the terminal in 0.1 %'),
    (357, 357, 1, 'On when A and B are on'), (358, 358, 1, 'Starts the delay'),
    (359, 359, 1, 'On after the delay'), (362, 362, 1, 'A plus B'),
    (363, 363, 1, 'Value to compare'), (364, 364, 1, 'On when the comparison holds'),
    (401, 401, 1, 'Terminal S1 Function Selection'), (402, 402, 1, 'Terminal S1 Input Filter'),
    (403, 403, 1, 'Terminal M1 Function Selection'), (404, 404, 1, 'Terminal A1 Signal Level'),
    (405, 405, 1, 'Terminal A1 Gain'), (406, 406, 1, 'Terminal AM Monitor Selection'),
    (407, 407, 1, 'Terminal AM Gain'), (408, 408, 1, 'Terminal FM Monitor Selection'),
    (409, 409, 1, 'Terminal FM Gain'), (410, 410, 1, 'Timer On-Delay Time'),
    (411, 411, 1, 'Compare Level'), (412, 412, 1, 'Compare Mode'), (413, 413, 1, 'Counter Preset'),
    (501, 501, 1, 'Comparison'), (502, 502, 1, 'Hysteresis'), (503, 503, 1, 'Inversion'),
    (511, 511, 1, 'Greater than'), (512, 512, 1, 'Less than'), (513, 513, 1, 'Equal'),
    (514, 514, 1, 'Disabled'), (515, 515, 1, 'Enabled'), (516, 516, 1, 'Normal'), (517, 517, 1, 'Inverted'),
    (601, 601, 1, 'QZ300.chm'),
    (611, 611, 1, 'Ethernet'), (612, 612, 1, 'RS-485'), (613, 613, 1, 'USB'), (614, 614, 1, 'Simulation'),
    (701, 701, 1, '2 ms'), (702, 702, 1, '4 ms'), (703, 703, 1, '8 ms'),
    (1101, 101, 2, '入出力'), (1102, 102, 2, '機能'), (1103, 103, 2, 'サブルーチン'),
    (1201, 201, 2, 'デジタル入力'), (1205, 205, 2, '論理積');

INSERT INTO BlockTabs (Id, TextId, Red, Green, Blue, TabType, OrderId) VALUES
    (1, 101, 0, 120, 215, 0, 1),
    (2, 102, 0, 160, 80, 0, 2),
    (3, 103, 200, 120, 0, 1, 3);

INSERT INTO BlockSubTabs (Id, BlockTabId, TextId, OrderId) VALUES
    (1, 1, 111, 1), (2, 1, 112, 2), (3, 2, 113, 1), (4, 2, 114, 2), (5, 3, 115, 1);

INSERT INTO Blocks (Id, DisplayName, DescriptionId, RequiresProMode, UseOnce, BitNumber, BitParm, BlockTabId,
    BlockOrder, GraphicOneTextLineOne, GraphicOneTextLineTwo, GraphicTwoTextLineOne, GraphicTwoTextLineTwo,
    BlockPairGroupId, IsCommentSynced, GraphicOne, GraphicTwo, IsActive, BlockSubTabId, DescriptionDetailsID,
    HelpFileLink, SimulatedInputEnabled) VALUES
    (1, 'DI S1', 201, 0, 1, 0, NULL, 1, 1, 'S1', NULL, NULL, NULL, NULL, 0, 'DigitalInput', NULL, 1, 1, 251, NULL, 1),
    (2, 'DO M1', 202, 0, 1, 0, NULL, 1, 2, 'M1', NULL, NULL, NULL, NULL, 0, 'DigitalOutput', NULL, 1, 1, 252, NULL, 0),
    (3, 'AI A1', 203, 0, 1, 0, NULL, 1, 3, 'A1', NULL, NULL, NULL, NULL, 0, 'AnalogInput', NULL, 1, 2, 253, NULL, 1),
    (4, 'AO', 204, 0, 0, 0, NULL, 1, 4, 'AO', NULL, NULL, NULL, NULL, 0, 'AnalogOutput', NULL, 1, 2, 254, NULL, 0),
    (5, 'AND', 205, 0, 0, 0, NULL, 2, 1, '&', NULL, NULL, NULL, NULL, 0, 'And', NULL, 1, 3, 255, NULL, 0),
    (6, 'TON', 206, 0, 1, 0, NULL, 2, 2, 'TON', NULL, NULL, NULL, NULL, 0, 'Timer', NULL, 1, 3, 256, NULL, 0),
    (7, 'ADD', 207, 1, 0, 0, NULL, 2, 3, '+', NULL, NULL, NULL, NULL, 0, 'Add', NULL, 1, 4, 257, NULL, 0),
    (8, 'CMP', 208, 0, 1, 0, NULL, 2, 4, 'CMP', NULL, NULL, NULL, NULL, 0, 'Compare', NULL, 1, 4, 258, NULL, 0),
    (9, 'CNT', 209, 0, 1, 0, NULL, 2, 5, 'CNT', NULL, NULL, NULL, NULL, 0, 'Counter', NULL, 0, 3, 259, NULL, 0);

INSERT INTO PortTypes (Id, ConnectionTypeName) VALUES
    (1, 'NumericInput'), (2, 'LogicInput'), (3, 'NumericOutput'), (4, 'LogicOutput');

-- PortValue: the value written to the connection parameters for this drive function.
INSERT INTO Ports (Id, PortValue, BlockId, PortTypeId, PortNumber, DescriptionId, DescriptionDetailsId) VALUES
    (1, 257, 1, 4, 1, 301, 351),
    (2, 513, 2, 2, 1, 302, 352),
    (3, 769, 3, 3, 1, 303, 353),
    (4, 1025, 4, 1, 1, 304, 354),
    (5, 1281, 5, 2, 1, 305, NULL),
    (6, 1282, 5, 2, 2, 306, NULL),
    (7, 1283, 5, 4, 3, 307, 357),
    (8, 1537, 6, 2, 1, 308, 358),
    (9, 1538, 6, 4, 2, 309, 359),
    (10, 1793, 7, 1, 1, 310, NULL),
    (11, 1794, 7, 1, 2, 311, NULL),
    (12, 1795, 7, 3, 3, 312, 362),
    (13, 2049, 8, 1, 1, 313, 363),
    (14, 2050, 8, 4, 2, 314, 364),
    (15, 2305, 9, 2, 1, 315, NULL),
    (16, 2306, 9, 3, 2, 316, NULL);

INSERT INTO Parameters (Id, ParameterName, DescriptionDetailsId) VALUES
    (1, 'H1-01', 401), (2, 'H1-02', 402), (3, 'H2-01', 403), (4, 'H3-01', 404), (5, 'H3-02', 405),
    (6, 'H4-01', 406), (7, 'H4-02', 407), (8, 'H4-04', 408), (9, 'H4-05', 409), (10, 'Q5-01', 410),
    (11, 'Q6-01', 411), (12, 'Q6-02', 412), (13, 'Q7-01', 413);

INSERT INTO BlockParameterRelationships (Id, BlockId, ParameterId, BlockOneUseWhenGreaterThanZero,
    ParameterHidden, HiddenSetValue, AnalogOutputAssignable, AnalogOutputValue) VALUES
    (1, 1, 1, 0, 0, NULL, 0, NULL),
    (2, 1, 2, 0, 1, 2, 0, NULL),
    (3, 2, 3, 0, 0, NULL, 0, NULL),
    (4, 3, 4, 0, 0, NULL, 0, NULL),
    (5, 3, 5, 0, 0, NULL, 0, NULL),
    (6, 4, 6, 0, 0, NULL, 1, 100),
    (7, 4, 7, 0, 0, NULL, 0, NULL),
    (8, 4, 8, 0, 0, NULL, 1, 100),
    (9, 4, 9, 0, 0, NULL, 0, NULL),
    (10, 6, 10, 0, 0, NULL, 0, NULL),
    (11, 8, 11, 0, 0, NULL, 0, NULL),
    (12, 8, 12, 0, 0, NULL, 0, NULL),
    (13, 9, 13, 0, 0, NULL, 0, NULL);

INSERT INTO BitParameterInfos (Id, BlockParameterRelationshipId, BitParameterName, BitMask, DescriptionId) VALUES
    (1, 12, 'Q6-02 Comparison', '0011', 501),
    (2, 12, 'Q6-02 Hysteresis', '0100', 502),
    (3, 3, 'H2-01 Inversion', '0001', 503);

INSERT INTO BitParameterSelectValues (Id, BitParameterInfoId, BitSelectionOrder, BitSelectionValue, DescriptionId) VALUES
    (1, 1, 1, '0000', 511), (2, 1, 2, '0001', 512), (3, 1, 3, '0010', 513),
    (4, 2, 1, '0000', 514), (5, 2, 2, '0100', 515),
    (6, 3, 1, '0000', 516), (7, 3, 2, '0001', 517);

INSERT INTO AnalogOutputs (Id, ParameterId, SelectValueString, SelectValueOrder, IsActive) VALUES
    (1, 6, 'Terminal AM', 1, 1),
    (2, 8, 'Terminal FM', 2, 1);

INSERT INTO AnalogOutputParameterRelationships (Id, AnalogOutputId, ParameterId) VALUES
    (1, 1, 7), (2, 2, 9);

INSERT INTO SpecialConnectionInfoTypes (Id, Name) VALUES
    (1, 'Subroutine'), (2, 'TemporaryRegister');

INSERT INTO SpecialConnectionInfoes (Id, SpecialConnectionTypeId, WriteConnectionValue, ReadConnectionValue) VALUES
    (1, 1, 2561, 2562),
    (2, 2, 2817, 2818),
    (3, 1, 2563, 2564),
    (4, 2, 2819, 2820);

INSERT INTO ScanTimeConnectionLimits (Id, SelectValue, NumberOfConnections, DescriptionId, AvailableInStandard,
    SingleStepMultiplier) VALUES
    (1, 0, 4, 701, 1, 1),
    (2, 1, 6, 702, 1, 2),
    (3, 2, 8, 703, 0, 4);

INSERT INTO SystemIdentifications (Id, UniqueKey, Description, Value, DescriptionId) VALUES
    (1, 'DBNAME', 'Database name', 'QZ300', NULL),
    (2, 'PRODCODE', 'Product code read from the drive', 'QZ300X', NULL),
    (3, 'PRODCODELEN', 'Product code length in registers', '3', NULL),
    (4, 'FWMIN', 'Lowest supported firmware', '1000', NULL),
    (5, 'FWMAX', 'Highest supported firmware', '1999', NULL),
    (6, 'ISCUSTOM', 'Custom drive', 'NO', NULL),
    (7, 'MAXCONNSTD', 'Connections in standard mode', '6', NULL),
    (8, 'MAXCONNPRO', 'Connections in pro mode', '8', NULL),
    (9, 'PASSWORD', 'Drive password for erasing the program', '1000', NULL),
    (10, 'FACTORYLVL', 'Factory access level', '3', NULL),
    (11, 'DRVINITCODE', 'Drive initialisation code', '2220', NULL),
    (12, 'DLLNAME', 'Parameter library', 'QZ300Param.dll', NULL),
    (13, 'SIMULATIONDLLNAME', 'Parameter library for simulation', 'QZ300Param.dll', NULL),
    (14, 'HELPFILE', 'Help file', NULL, 601),
    (15, 'DWEZPLATFORM', 'Platform', '1', NULL),
    (16, 'SIMULATIONINTERVAL', 'Simulation interval in ms', '500', NULL),
    (17, 'SCANTIMEENABLED', 'Scan time selectable', 'YES', NULL),
    (18, 'DWEZENVAL', 'Value that enables programming', '1', NULL),
    (19, 'CHECKSUMLEN', 'Checksum length in bytes', '16', NULL),
    (20, 'COMMETHOD1', 'Ethernet', '1', 611),
    (21, 'COMMETHOD2', 'RS-485', '5', 612),
    (22, 'COMMETHOD3', 'USB', '10', 613),
    (23, 'COMMETHOD4', 'Simulation', '999', 614);

-- Status parameters: a parameter name, or a register number where there is no parameter.
INSERT INTO SpecialParameterStatuses (Id, UniqueKey, Description, ParameterId, RegisterNo, SpecialAccess) VALUES
    (1, 'ACCESSLVL', 'Access level', 'A1-01', NULL, 1),
    (2, 'CTRLMTD', 'Control method', 'A1-02', NULL, 0),
    (3, 'DRVINIT', 'Initialise parameters', 'A1-03', NULL, 1),
    (4, 'DRVPASS', 'Password', 'A1-04', NULL, 1),
    (5, 'REGION', 'Region code', 'A1-05', NULL, 0),
    (6, 'DWEZEN', 'Programming enable', 'Q0-01', NULL, 0),
    (7, 'PROGEN', 'Program enable', 'Q0-02', NULL, 0),
    (8, 'SCANTIME', 'Scan time', 'Q0-03', NULL, 0),
    (9, 'SWID', 'Software id', 'Q0-04', NULL, 0),
    (10, 'USERID', 'User id', 'Q0-05', NULL, 0),
    (11, 'CUSTNO', 'Customer number', 'Q0-06', NULL, 0),
    (12, 'CHKSUM', 'Program checksum (Q2-01 to Q2-08)', 'Q2-01', NULL, 0),
    (13, 'DRVSTAT', 'Drive status', 'U1-12', NULL, 0),
    (14, 'PRODCODE', 'Product code (U1-14 to U1-16)', 'U1-14', NULL, 0),
    (15, 'DRVCPULOAD', 'CPU load', 'U1-21', NULL, 0),
    (16, 'DWEZPLTFRM', 'Platform', 'U1-25', NULL, 0),
    (17, 'ROMENTER', 'Enter command', NULL, 2320, 0),
    -- Connection parameters, listed out of order: the engine sorts them by parameter id.
    (116, 'CON16', 'Connection 16', 'Q1-16', NULL, 0), (115, 'CON15', 'Connection 15', 'Q1-15', NULL, 0),
    (114, 'CON14', 'Connection 14', 'Q1-14', NULL, 0), (113, 'CON13', 'Connection 13', 'Q1-13', NULL, 0),
    (112, 'CON12', 'Connection 12', 'Q1-12', NULL, 0), (111, 'CON11', 'Connection 11', 'Q1-11', NULL, 0),
    (110, 'CON10', 'Connection 10', 'Q1-10', NULL, 0), (109, 'CON9', 'Connection 9', 'Q1-09', NULL, 0),
    (108, 'CON8', 'Connection 8', 'Q1-08', NULL, 0), (107, 'CON7', 'Connection 7', 'Q1-07', NULL, 0),
    (106, 'CON6', 'Connection 6', 'Q1-06', NULL, 0), (105, 'CON5', 'Connection 5', 'Q1-05', NULL, 0),
    (104, 'CON4', 'Connection 4', 'Q1-04', NULL, 0), (103, 'CON3', 'Connection 3', 'Q1-03', NULL, 0),
    (102, 'CON2', 'Connection 2', 'Q1-02', NULL, 0), (101, 'CON1', 'Connection 1', 'Q1-01', NULL, 0),
    (201, 'CONMON1', 'Connection monitor 1', 'U8-01', NULL, 0), (202, 'CONMON2', 'Connection monitor 2', 'U8-02', NULL, 0),
    (203, 'CONMON3', 'Connection monitor 3', 'U8-03', NULL, 0), (204, 'CONMON4', 'Connection monitor 4', 'U8-04', NULL, 0),
    (205, 'CONMON5', 'Connection monitor 5', 'U8-05', NULL, 0), (206, 'CONMON6', 'Connection monitor 6', 'U8-06', NULL, 0),
    (207, 'CONMON7', 'Connection monitor 7', 'U8-07', NULL, 0), (208, 'CONMON8', 'Connection monitor 8', 'U8-08', NULL, 0),
    (209, 'CONMON9', 'Connection monitor 9', 'U8-09', NULL, 0), (210, 'CONMON10', 'Connection monitor 10', 'U8-10', NULL, 0),
    (211, 'CONMON11', 'Connection monitor 11', 'U8-11', NULL, 0), (212, 'CONMON12', 'Connection monitor 12', 'U8-12', NULL, 0),
    (213, 'CONMON13', 'Connection monitor 13', 'U8-13', NULL, 0), (214, 'CONMON14', 'Connection monitor 14', 'U8-14', NULL, 0),
    (215, 'CONMON15', 'Connection monitor 15', 'U8-15', NULL, 0), (216, 'CONMON16', 'Connection monitor 16', 'U8-16', NULL, 0);
