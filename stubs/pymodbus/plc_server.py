#!/usr/bin/python3
"""Stand-in for the PLC that PLC_ModbusTcp talks to: Debian's python3-pymodbus Modbus TCP
server on 127.0.0.1, serving any number of connections at once. Coils, discrete inputs, holding
and input registers each hold 10000 addresses from 0 (zero_mode: the driver's addresses are the
Modbus PDU addresses); an address past them gets an exception reply. Coils and holding registers
start at 0; the read-only inputs are wired as fixed signals: input register N holds N, discrete
input N is on when N is odd. Usage: plc_server.py PORT"""
import sys
from pymodbus.datastore import ModbusSequentialDataBlock, ModbusServerContext, ModbusSlaveContext
from pymodbus.server import StartTcpServer

size = 10000
store = ModbusSlaveContext(zero_mode=True,
                           co=ModbusSequentialDataBlock(0, [0] * size),
                           di=ModbusSequentialDataBlock(0, [n % 2 for n in range(size)]),
                           hr=ModbusSequentialDataBlock(0, [0] * size),
                           ir=ModbusSequentialDataBlock(0, list(range(size))))
StartTcpServer(context=ModbusServerContext(slaves=store, single=True), address=("127.0.0.1", int(sys.argv[1])))
